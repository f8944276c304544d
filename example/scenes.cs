// Builds the planet and the submarine scenes in code, as the editor's scenes would, with no art.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The handles that Program and the tests read back after Scenes.Planet builds the objects.
/// </summary>
public class PlanetScene
{
    public GameManager Manager;
    public GameObject Planet;
    public PlayerScript Player;
    public PlayerScript Remote;
    public GameObject CameraClone;
}

public static class Scenes
{
    /// <summary>
    /// Each Engine.Frame call covers this many seconds before Time.timeScale scales it into
    /// deltaTime.
    /// </summary>
    public const float FrameSeconds = 0.1f;

    // a field, private [SerializeField] ones too, as a scene load sets them
    public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);
    /// <summary>
    /// The value is unboxed, so T must be the field's exact type; reading a float field as double
    /// throws InvalidCastException.
    /// </summary>
    public static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);
    /// <summary>
    /// Searches the runtime type for public and non-public instance fields. A private field
    /// declared on a base class is not found. A missing field gives null, and Set or Get then
    /// throws NullReferenceException.
    /// </summary>
    static FieldInfo Field(object target, string field) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    /// <summary>
    /// The position is set while the object has no parent, and SetParent keeps the world position,
    /// so height is a world height. For example, Make(root, 15) under a root at y 15 ends up with
    /// zero local offset.
    /// </summary>
    static GameObject Make(GameObject parent = null, float height = 0f, string tag = "Untagged")
    {
        var made = new GameObject { tag = tag };
        made.transform.position = new Vector3(0f, height, 0f);
        made.transform.SetParent(parent?.transform);
        return made;
    }

    public static PlanetScene Planet()
    {
        // Clears every object, the input state and the time scale, so each new scene starts empty;
        // each test class instance builds its own scene this way.
        Engine.Reset();
        var scene = new PlanetScene { Manager = Make(tag: "GameManager").AddComponent<GameManager>() };
        // With G = 1 and mass 10, the gravity test expects a first-frame drop of 10/15 × 0.1 at
        // radius 15.
        scene.Manager.BigG = 1f;
        scene.Manager.CurrentPlanetsMass = 10f;
        scene.Planet = Make(tag: "Planet");
        // a unit sphere of rings from pole to pole
        scene.Planet.AddComponent<MeshFilter>().mesh = new Mesh { vertices = Enumerable.Range(0, 17 * 32).Select(i => Around(MathF.PI * (i / 32) / 16, MathF.PI * (i % 32) / 16)).ToArray() };
        // The collider starts with no sharedMesh, and CharacterController.Move skips such
        // colliders. The terrain test expects it to share the filter's mesh after one frame.
        scene.Planet.AddComponent<MeshCollider>();
        scene.Planet.AddComponent<MeshRenderer>();
        var edit = scene.Planet.AddComponent<SphereMeshEdit>();
        // Six values, which the terrain test reads as three pairs: an even entry scales the noise
        // input and the next entry weights that layer.
        Set(edit, "PerlinMultipliers", new[] { 1.3f, 8f, 3.7f, 2f, 11.1f, 0.5f });
        // Five materials named "0" to "4"; the planet-switch test expects the shown name to stay
        // in that range.
        Set(edit, "PlanetMaterials", Enumerable.Range(0, 5).Select(i => new Material { name = i.ToString() }).ToArray());
        // The local player sits at y = +15 and the remote at y = −15, both marked as server.
        scene.Player = MakePlayer(15f, true);
        // The zoom test expects this camera to copy the local camera's field of view and world
        // rotation.
        scene.CameraClone = Make(tag: "PlayerCameraClone");
        scene.CameraClone.AddComponent<Camera>();
        scene.Remote = MakePlayer(-15f, false);
        return scene;
    }

    /// <summary>
    /// down is the angle from +y and around is the azimuth: down 0 gives (0, 1, 0), and down π/2
    /// with around 0 gives (1, 0, 0).
    /// </summary>
    static Vector3 Around(float down, float around) => new Vector3(MathF.Sin(down) * MathF.Cos(around), MathF.Cos(down), MathF.Sin(down) * MathF.Sin(around));

    /// <summary>
    /// Builds the chain root, PlayerCube, CameraObject, FlashlightObject, all at the same world
    /// height, so each has zero local offset. The remote-player test expects the "MainCamera" tag
    /// to be cleared on the remote after a frame.
    /// </summary>
    static PlayerScript MakePlayer(float height, bool local)
    {
        var root = Make(height: height);
        root.AddComponent<CharacterController>();
        var player = root.AddComponent<PlayerScript>();
        player.isLocalPlayer = local;
        player.isServer = true;
        player.PlayerCube = Make(root, height);
        player.CameraObject = Make(player.PlayerCube, height, "MainCamera");
        player.CameraObject.AddComponent<Camera>();
        player.CameraObject.AddComponent<AudioListener>();
        player.FlashlightObject = Make(player.CameraObject, height);
        return player;
    }

    public static SubmarineScript Submarine()
    {
        Engine.Reset();
        var sub = Make().AddComponent<SubmarineScript>();
        sub.isServer = true;
        sub.AllThatsNotTheSubObject = Make();
        // The surface sits 2 above the submarine at the origin, which the depth test expects to
        // read as depth 2.
        sub.OceanSurfaceObject = Make(sub.AllThatsNotTheSubObject, 2f);
        sub.CubeCenter = Make(sub.gameObject, 3f);
        sub.CubeVelocityIndicator = Make(sub.gameObject);
        sub.BallastWaterObject = Make(sub.gameObject);
        // The ballast water runs from y −2 to −1 and the leak water from −1 to 1. Under a parent
        // at the origin these are also world positions.
        sub.BallastWaterStartPosObject = Make(sub.gameObject, -2f);
        sub.BallastWaterEndPosObject = Make(sub.gameObject, -1f);
        sub.LeakWaterObject = Make(sub.gameObject);
        sub.LeakWaterStartPosObject = Make(sub.gameObject, -1f);
        sub.LeakWaterEndPosObject = Make(sub.gameObject, 1f);
        sub.WaterParticlesObjects = new[] { Make(sub.gameObject) };
        sub.WaterParticlesObjects[0].AddComponent<ParticleSystem>();
        return sub;
    }
}
