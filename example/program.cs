// Plays the planet or the submarine scene from standard input, a line a frame, and prints the state after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string name = args.FirstOrDefault();
        // With no arguments FirstOrDefault gives null, which matches neither name, so the program
        // prints usage and exits with 2.
        if (name != "planet" && name != "submarine")
        {
            Console.Error.WriteLine("usage: example planet|submarine");
            return 2;
        }
        // Invariant culture makes float.Parse read a dot as the decimal point ("MouseX=0.5") and
        // makes the F2, F3 and G3 output use dots on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Exactly one of planet and sub is non-null. Each Scenes builder starts with Engine.Reset,
        // so only the chosen scene's objects exist and get Start and Update calls.
        var planet = name == "planet" ? Scenes.Planet() : null;
        var sub = planet == null ? Scenes.Submarine() : null;
        string line;
        // Each input line drives exactly one frame, numbered from 1, and the loop ends at end of
        // input.
        for (int frame = 1; (line = Console.ReadLine()) != null; frame++)
        {
            // Mouse and keys start empty on each line. Engine.Frame replaces the held set each
            // call, so a key missing from the next line counts as released, and the mouse counts
            // as not moving.
            var mouse = new float[2];
            var keys = new List<KeyCode>();
            // Runs of spaces are skipped, so an empty line still gives a frame, with no keys and
            // no mouse movement.
            foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (word.StartsWith("MouseX=") || word.StartsWith("MouseY="))
                {
                    // word[5] is 'X' or 'Y', giving index 0 or 1: "MouseY=-2.5" sets mouse[1] to
                    // -2.5. A bad number makes float.Parse throw and ends the program.
                    mouse[word[5] - 'X'] = float.Parse(word.Substring(7));
                }
                else if (Enum.TryParse(word, out KeyCode key))
                {
                    keys.Add(key);
                }
                else
                {
                    Console.Error.WriteLine($"unknown key {word}");
                }
            }
            Engine.Frame(Scenes.FrameSeconds, mouse[0], mouse[1], keys.ToArray());
            Console.WriteLine($"{frame}: " + (planet != null ? Describe(planet) : Describe(sub)));
            // Vertex radii are printed once, after the first frame's Start and Update have run,
            // giving the terrain height range.
            if (planet != null && frame == 1)
            {
                var radii = planet.Planet.GetComponent<MeshFilter>().mesh.vertices.Select(v => v.magnitude).ToArray();
                Console.WriteLine($"planet: {radii.Length} vertices, radius {radii.Min():F2} to {radii.Max():F2}");
            }
        }
        return 0;
    }

    static string Describe(PlanetScene scene)
    {
        var player = scene.Player;
        var remote = scene.Remote.CameraObject;
        // material?.name prints nothing while the renderer has no material assigned.
        return $"position {player.transform.position} look {player.CameraObject.transform.forward} fov {player.CameraObject.GetComponent<Camera>().fieldOfView:F2} clone fov {scene.CameraClone.GetComponent<Camera>().fieldOfView:F2}"
            + $" flashlight {player.FlashlightObject.activeSelf} cursor {Cursor.lockState} planet {scene.Manager.CurrentPlanetNumber} material {scene.Planet.GetComponent<MeshRenderer>().material?.name}"
            + $" time x{scene.Manager.GlobalTimeStepMultiplier:G3} remote camera {remote.tag} enabled {remote.GetComponent<Camera>().enabled}";
    }

    static string Describe(SubmarineScript sub)
    {
        var particles = sub.WaterParticlesObjects[0].GetComponent<ParticleSystem>().velocityOverLifetime;
        // The private fields are read through Scenes.Get by name, which throws if a field by that
        // name is absent.
        return $"ballast {Scenes.Get<float>(sub, "SubmarineWaterFilled"):F2} velocity {Scenes.Get<Vector3>(sub, "Velocity")} depth {Scenes.Get<float>(sub, "Depth"):F2}"
            + $" pressure {sub.SubmarinePressureKpa:F3} kPa {Scenes.Get<float>(sub, "SubmarinePressureAtm"):F3} atm controlling {sub.IsControllingSub}"
            + $" ballast water {sub.BallastWaterObject.activeSelf} leak water {sub.LeakWaterObject.activeSelf} particles ({particles.x.constant:F2}, {particles.y.constant:F2}, {particles.z.constant:F2})";
    }
}
