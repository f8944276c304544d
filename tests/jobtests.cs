/*
 * xUnit tests that build a fresh scene, drive it through Engine.Frame with chosen keys and mouse
 * values, and check the results through public members and reflected private fields.
 * SubmarineTests reuse the Frames and Near helpers imported statically from PlanetTests. Each call
 * replaces the held keys, so GetKeyDown sees a key as newly pressed only when it was absent in the
 * call before. That is why many tests put a keyless frame between two presses of the same key.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static PlanetTests;

// The engine's state is static: one test at a time, each from a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PlanetTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so this initializer gives every test its own
    /// reset scene.
    /// </summary>
    readonly PlanetScene Scene = Scenes.Planet();
    PlayerScript Player => Scene.Player;
    float Fov => Player.CameraObject.GetComponent<Camera>().fieldOfView;
    float Distance => Player.transform.position.magnitude;
    Vector3[] Vertices => Scene.Planet.GetComponent<MeshFilter>().mesh.vertices;
    string Material => Scene.Planet.GetComponent<MeshRenderer>().material.name;

    public static void Frames(int count, params KeyCode[] keys)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(Scenes.FrameSeconds, 0f, 0f, keys);
        }
    }

    public static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
    /// <summary>
    /// Compares only where each rotation sends forward, so two rotations that differ just by a
    /// twist about forward pass as equal.
    /// </summary>
    static void Near(Quaternion expected, Quaternion actual) => Near(expected * Vector3.forward, actual * Vector3.forward);

    [Fact]
    public void WalkMovesAlongThePlayerCube()
    {
        // 80 frames is also the count after which the gravity test expects the player to have
        // landed.
        Frames(80);
        foreach (var key in new[] { KeyCode.W, KeyCode.S, KeyCode.D, KeyCode.A })
        {
            var before = Player.transform.position;
            Frames(1, key);
            var cube = Player.PlayerCube.transform;
            // Expects each keyed 0.1 s frame to move the player exactly one unit along the cube's
            // forward or right axis: S and A give the negative axes.
            Near(before + (key == KeyCode.W ? cube.forward : key == KeyCode.S ? -cube.forward : key == KeyCode.D ? cube.right : -cube.right), Player.transform.position);
        }
    }

    [Fact]
    public void MouseTurnsTheCubeAndPitchesTheCamera()
    {
        Engine.Frame(Scenes.FrameSeconds, 1f, 1f);
        // After one frame with both mouse axes at 1, the cube is expected to yaw 2 × 90 × 0.0111 ≈
        // 2.0° about up, and the camera to pitch the same angle negatively about right.
        Near(Quaternion.AngleAxis(2f * 90f * 0.0111f, Vector3.up), Player.PlayerCube.transform.localRotation);
        Near(Quaternion.AngleAxis(-2f * 90f * 0.0111f, Vector3.right), Player.CameraObject.transform.localRotation);
    }

    [Fact]
    public void ZoomChangesTheFovWithinItsEndsAndTheCloneFollows()
    {
        // Starting from the default 60, one Q frame is expected to give 81. An E frame should then
        // show 89.1 on the clone, a second E frame should stop at 90, and 100 Q frames should stop
        // at 0.01.
        Engine.Frame(Scenes.FrameSeconds, 0f, 1f, KeyCode.Q);
        Assert.Equal(81f, Fov, 3);
        Frames(1, KeyCode.E);
        Assert.Equal(89.1f, Scene.CameraClone.GetComponent<Camera>().fieldOfView, 3);
        Near(Player.CameraObject.transform.rotation, Scene.CameraClone.transform.rotation);
        Frames(1, KeyCode.E);
        Assert.Equal(90f, Fov);
        Frames(100, KeyCode.Q);
        Assert.Equal(0.01f, Fov);
    }

    [Fact]
    public void CommaAndPeriodScaleTime()
    {
        // Engine.Frame reads timeScale before any Update runs, and GameManager, created first,
        // runs its Update before the players in each frame. So the Comma press in call 1 reaches
        // timeScale in call 2's Update and shows in call 3's deltaTime: 0.1 × 0.1 = 0.01.
        Frames(1, KeyCode.Comma);
        Frames(2);
        Assert.Equal(0.01f, Time.deltaTime, 5);
        Frames(1, KeyCode.Period);
        Frames(2);
        Assert.Equal(0.1f, Time.deltaTime, 5);
    }

    [Fact]
    public void PlanetSwitchChangesTheMaterialWithin0To4()
    {
        // Expects O at planet 0 to stay at 0, so P yields "1". After six more P presses from 0,
        // the name is expected to stop at "4".
        Frames(1, KeyCode.O);
        Frames(1, KeyCode.P);
        Frames(1);
        Assert.Equal("1", Material);
        Frames(1, KeyCode.O);
        Frames(1);
        Assert.Equal("0", Material);
        for (int i = 0; i < 6; i++)
        {
            Frames(1, KeyCode.P);
            Frames(1);
        }
        Assert.Equal("4", Material);
    }

    [Fact]
    public void GravityPullsTillTheGroundAndSpaceJumps()
    {
        Frames(1);
        // Expects the first frame to move the player from radius 15 inward by G·M/r·dt = 1 × 10 /
        // 15 × 0.1 ≈ 0.067.
        Assert.Equal(15f - 10f / 15f * 0.1f, Distance, 3);
        // The remote at y = −15 is expected to have its up pointing away from the planet's centre,
        // which is −y there.
        Near(new Vector3(0f, -1f, 0f), Scene.Remote.transform.rotation * Vector3.up);
        Frames(80);
        float landed = Distance;
        Assert.False(Scenes.Get<bool>(Player, "IsFalling"));
        Frames(1, KeyCode.Space);
        // A Space frame is expected to lift the player 10 units within the same frame, and the
        // next frame to pull it back down.
        Assert.Equal(landed + 10f, Distance, 3);
        Frames(1);
        Assert.True(Distance < landed + 10f);
    }

    [Fact]
    public void FlashlightTogglesAndTakesThePeersState()
    {
        Frames(1, KeyCode.F);
        Frames(1);
        Assert.False(Player.FlashlightObject.activeSelf);
        Frames(1, KeyCode.F);
        Frames(1);
        Assert.True(Player.FlashlightObject.activeSelf);
        // The Rpc is called directly here; the Mirror stub runs it in place.
        Scene.Remote.RpcGiveClientsTheAttributes(false);
        Assert.False(Scene.Remote.IsFlashlightOn);
    }

    [Fact]
    public void EscapeTogglesTheMouseLock()
    {
        Frames(1, KeyCode.Escape);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Frames(1);
        Frames(1, KeyCode.Escape);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void RemotePlayersCameraIsOffAndTakesTheSentRotation()
    {
        Frames(1);
        var camera = Scene.Remote.CameraObject;
        // The remote's camera is expected to be untagged and disabled. A sent rotation should
        // apply to the remote but not to the local player, while the Cmd call should apply it to
        // the local player.
        Assert.Equal("Untagged", camera.tag);
        Assert.False(camera.GetComponent<Camera>().enabled);
        Assert.False(camera.GetComponent<AudioListener>().enabled);
        var turned = Quaternion.AngleAxis(30f, Vector3.right);
        Scene.Remote.RpcGiveClientCameraRotation(turned);
        Player.RpcGiveClientCameraRotation(turned);
        Near(turned, camera.transform.localRotation);
        Near(Quaternion.identity, Player.CameraObject.transform.localRotation);
        Player.CmdGiveServerCameraRotation(turned);
        Near(turned, Player.CameraObject.transform.localRotation);
    }

    [Fact]
    public void TerrainIsThreeLayersOfNoiseRedoneEverySecond()
    {
        var unit = Vertices;
        var edit = Scene.Planet.GetComponent<SphereMeshEdit>();
        float[] m = Scenes.Get<float[]>(edit, "PerlinMultipliers");
        // Sums three noise layers: each samples PerlinNoise at (x, y) scaled by m[0], m[2] or
        // m[4], and weights the result by m[1], m[3] or m[5].
        float Noise(float x, float y) => Mathf.PerlinNoise(x * m[0], y * m[0]) * m[1] + Mathf.PerlinNoise(x * m[2], y * m[2]) * m[3] + Mathf.PerlinNoise(x * m[4], y * m[4]) * m[5];
        Frames(1);
        Assert.Same(Scene.Planet.GetComponent<MeshFilter>().mesh, Scene.Planet.GetComponent<MeshCollider>().sharedMesh);
        foreach (var (v, x, y) in new[] { (Vector3.right, 1f, 0f), (Vector3.up, 1f, 1f), (Vector3.forward, 0f, 1f) })
        {
            // FindIndex takes the first unit vertex at v: right is index 256 (ring 8, step 0), up
            // is index 0 (the pole), and forward is 264. Each vertex is expected to lie along its
            // unit direction at the height Noise(x, y).
            Near(v * Noise(x, y), Vertices[System.Array.FindIndex(unit, u => (u - v).magnitude < 1e-3f)]);
        }
        float east = Vertices.Max(v => v.x);
        Scenes.Set(edit, "PerlinMultipliers", m.Select(x => x / 2f).ToArray());
        Scenes.Set(edit, "DoAutoChange", true);
        // With auto change on, heights are expected to stay put for 9 frames (0.9 s) and to be
        // redone with the halved multipliers within the next two.
        Frames(9);
        Assert.Equal(east, Vertices.Max(v => v.x));
        Frames(2);
        Scenes.Set(edit, "PerlinMultipliers", m);
        Frames(1);
        Assert.NotEqual(east, Vertices.Max(v => v.x), 3);
    }
}

public class SubmarineTests
{
    readonly SubmarineScript Sub = Scenes.Submarine();
    Vector3 Velocity => Scenes.Get<Vector3>(Sub, "Velocity");
    float Ballast => Scenes.Get<float>(Sub, "SubmarineWaterFilled");

    [Fact]
    public void KeysSteerAndFillTheBallastTillGHandsThemOver()
    {
        Sub.isServer = false;
        // Ballast starts at 0.25 here. W and A together are expected to give a velocity of (0.1,
        // 0, 0.1), and S and D to undo it. Each LeftShift or Space frame should change the ballast
        // by 0.1. After a second G press, W is expected to leave the velocity unchanged.
        Frames(1, KeyCode.G, KeyCode.W, KeyCode.A);
        Near(new Vector3(0.1f, 0f, 0.1f), Velocity);
        Frames(1, KeyCode.S, KeyCode.D, KeyCode.LeftShift);
        Near(new Vector3(0f, 0f, 0f), Velocity);
        Assert.Equal(0.35f, Ballast, 5);
        Frames(1, KeyCode.Space, KeyCode.W);
        Assert.Equal(0.25f, Ballast, 5);
        Frames(1, KeyCode.LeftShift);
        Frames(1, KeyCode.X);
        Near(new Vector3(0f, 0f, 0f), Velocity);
        Assert.Equal(0.25f, Ballast);
        Frames(1, KeyCode.G);
        Frames(1, KeyCode.W);
        Assert.False(Sub.IsControllingSub);
        Assert.Equal(0f, Velocity.x);
    }

    [Fact]
    public void BallastMovesTheWorldAndSwitchesTheWaterAtHalfFull()
    {
        Scenes.Set(Sub, "Velocity", new Vector3(1f, 0f, 2f));
        Scenes.Set(Sub, "SubmarineWaterFilled", 0.5f);
        Frames(1);
        // Across these tests the expected y velocity fits 25 × ballast − 6.25: ballast 0 gives
        // −6.25, 0.5 gives 6.25 and 1 gives 18.75. The world is expected to move by the velocity ×
        // 0.1 s: (0.1, 0.625, 0.2).
        Near(new Vector3(1f, 6.25f, 2f), Velocity);
        Near(new Vector3(0.1f, 0.625f, 0.2f), Sub.AllThatsNotTheSubObject.transform.position);
        Near(new Vector3(-1f, 3f, -2f), Sub.CubeVelocityIndicator.transform.position);
        // At 0.5 the leak water is expected at the start of its −1..1 range. At 0.45 the ballast
        // water is expected at Lerp(−2, −1, 0.9) = −1.1, that is, t = 2 × 0.45.
        Near(new Vector3(0f, -1f, 0f), Sub.LeakWaterObject.transform.position);
        Assert.False(Sub.BallastWaterObject.activeSelf);
        var particles = Sub.WaterParticlesObjects[0].GetComponent<ParticleSystem>().velocityOverLifetime;
        Near(new Vector3(1f, -2f, 7.25f), new Vector3(particles.x.constant, particles.y.constant, particles.z.constant));
        Scenes.Set(Sub, "SubmarineWaterFilled", 0.45f);
        Frames(1);
        Assert.False(Sub.LeakWaterObject.activeSelf);
        Near(new Vector3(0f, -1.1f, 0f), Sub.BallastWaterObject.transform.position);
    }

    [Fact]
    public void BallastIsKeptWithin0To1()
    {
        // Ten LeftShift frames from 0.25 would reach 1.25 but are expected to stop at 1; twelve
        // Space frames are then expected to stop at 0.
        Frames(10, KeyCode.LeftShift);
        Frames(1);
        Assert.Equal(18.75f, Velocity.y);
        Frames(12, KeyCode.Space);
        Frames(1);
        Assert.Equal(-6.25f, Velocity.y);
    }

    [Fact]
    public void DepthGivesThePressureAndIsNeverBelow0()
    {
        Frames(1);
        Assert.Equal(2f, Scenes.Get<float>(Sub, "Depth"), 5);
        // The expected pressure is 101.325 kPa plus 9.999997 kPa per unit of depth, and the atm
        // value is that kPa figure divided by 101.325.
        Assert.Equal(101.325f + 2f * 9.999997f, Sub.SubmarinePressureKpa, 3);
        Assert.Equal(Sub.SubmarinePressureKpa / 101.325f, Scenes.Get<float>(Sub, "SubmarinePressureAtm"), 5);
        Scenes.Set(Sub, "SubmarineWaterFilled", 0f);
        // With the ballast empty, each frame is expected to move the world 0.625 down, so the
        // surface ends at 2 − 6 × 0.625 = −1.75. The pressure is then expected to stay at the
        // surface value 101.325.
        Frames(6);
        Assert.True(Sub.OceanSurfaceObject.transform.position.y < 0f);
        Assert.Equal(101.325f, Sub.SubmarinePressureKpa);
    }

    [Fact]
    public void PeersTakeTheSentBallastAndVelocity()
    {
        // Rpc and Cmd are called directly; the Mirror stub runs them in place.
        Sub.RpcGiveClientsTheAttributes(0.6f, new Vector3(1f, 0f, 0f));
        Assert.Equal(0.6f, Ballast);
        Near(new Vector3(1f, 0f, 0f), Velocity);
        Sub.CmdGiveServerTheAttributes(0.4f, new Vector3(0f, 0f, 2f));
        Assert.Equal(0.4f, Ballast);
    }
}
