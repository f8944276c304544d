// Plain stand-in for the Unity engine, which can't be had here: only the members that src/ and the example
// call, and Engine.Frame. No rendering; physics only as a CharacterController stopping at a MeshCollider.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Engine
{
    public static void Reset()
    {
        GameObject.All.Clear();
        Input.Held.Clear();
        Input.Last.Clear();
        Time.timeScale = 1f;
    }

    // Start once, then Update, on every script of every active object
    public static void Frame(float seconds, float mouseX, float mouseY, params KeyCode[] keys)
    {
        Input.Last = Input.Held;
        Input.Held = new HashSet<KeyCode>(keys);
        Input.MouseX = mouseX;
        Input.MouseY = mouseY;
        Time.deltaTime = seconds * Time.timeScale;
        // Only each object's own activeSelf is checked here. Unity also skips scripts under an
        // inactive parent (activeInHierarchy), so here a child of a hidden object still gets Start
        // and Update.
        var scripts = GameObject.All.Where(o => o.activeSelf).SelectMany(o => o.Scripts).Where(s => s.enabled).ToList();
        foreach (var script in scripts.Where(s => !s.Started))
        {
            script.Started = true;
            Call(script, "Start");
        }
        foreach (var script in scripts)
        {
            Call(script, "Update");
        }
    }

    internal static void Call(MonoBehaviour script, string method, params object[] args)
    {
        script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, args);
    }
}

public class GameObject
{
    internal static readonly List<GameObject> All = new List<GameObject>();
    readonly List<Component> Components = new List<Component>();
    /// <summary>
    /// Any tag string is accepted here, whereas Unity throws when code assigns a tag that is not
    /// defined in the project.
    /// </summary>
    public string tag = "Untagged";
    public bool activeSelf { get; private set; } = true;
    public Transform transform { get; }

    public GameObject()
    {
        transform = AddComponent<Transform>();
        All.Add(this);
    }

    internal IEnumerable<MonoBehaviour> Scripts => Components.OfType<MonoBehaviour>();
    public bool CompareTag(string tag) => this.tag == tag;
    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    public static GameObject FindGameObjectWithTag(string tag) => All.FirstOrDefault(o => o.activeSelf && o.tag == tag);

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        Components.Add(component);
        return component;
    }
}

public class Component
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool Started;
}

public class Transform : Component
{
    Transform Parent;
    Vector3 LocalPosition;
    public Quaternion localRotation = Quaternion.identity;

    public Vector3 position
    {
        get => Parent == null ? LocalPosition : Parent.position + Parent.rotation * LocalPosition;
        set => LocalPosition = Parent == null ? value : Quaternion.Inverse(Parent.rotation) * (value - Parent.position);
    }

    public Quaternion rotation
    {
        get => Parent == null ? localRotation : Parent.rotation * localRotation;
        set => localRotation = Parent == null ? value : Quaternion.Inverse(Parent.rotation) * value;
    }

    public Vector3 up
    {
        set => rotation = Quaternion.FromToRotation(Vector3.up, value);
    }

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
    public void Translate(Vector3 translation) => position = position + rotation * translation;

    // keeps the world position and rotation
    public void SetParent(Transform parent)
    {
        var worldPosition = position;
        var worldRotation = rotation;
        Parent = parent;
        position = worldPosition;
        rotation = worldRotation;
    }
}

public class Camera : Behaviour
{
    public float fieldOfView = 60f;
}

public class AudioListener : Behaviour
{
}

public class CharacterController : Component
{
    // a move ending inside a mesh collider (its farthest vertex bounds it) is not made: the mover collides
    public void Move(Vector3 motion)
    {
        var target = transform.position + motion;
        foreach (var other in GameObject.All.Where(o => o.activeSelf && o.GetComponent<MeshCollider>()?.sharedMesh != null))
        {
            if ((target - other.transform.position).magnitude < other.GetComponent<MeshCollider>().sharedMesh.vertices.Max(v => v.magnitude))
            {
                foreach (var script in gameObject.Scripts)
                {
                    // Unity's CharacterController stops at the contact and slides along the
                    // collider, reporting the hit through OnControllerColliderHit. This stub drops
                    // the whole move and calls OnCollisionEnter instead.
                    Engine.Call(script, "OnCollisionEnter", new Collision());
                }
                return;
            }
        }
        transform.position = target;
    }
}

public class Collision
{
}

public class Mesh
{
    Vector3[] Vertices;
    public Vector3[] vertices { get => (Vector3[])Vertices.Clone(); set => Vertices = (Vector3[])value.Clone(); }

    // nothing is rendered
    public void RecalculateNormals()
    {
    }

    public void RecalculateBounds()
    {
    }
}

public class MeshFilter : Component
{
    public Mesh mesh;
}

public class MeshCollider : Component
{
    public Mesh sharedMesh;
}

public class Material
{
    public string name;
}

public class MeshRenderer : Component
{
    public Material material;
}

public class ParticleSystem : Component
{
    public VelocityOverLifetimeModule velocityOverLifetime = new VelocityOverLifetimeModule();

    public class VelocityOverLifetimeModule
    {
        public MinMaxCurve x;
        public MinMaxCurve y;
        public MinMaxCurve z;
    }

    public struct MinMaxCurve
    {
        public float constant;
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
    }
}

public enum KeyCode
{
    A, D, E, F, G, O, P, Q, S, W, X, Space, Comma, Period, Escape, LeftShift
}

public static class Input
{
    internal static HashSet<KeyCode> Held = new HashSet<KeyCode>();
    internal static HashSet<KeyCode> Last = new HashSet<KeyCode>();
    internal static float MouseX;
    internal static float MouseY;
    public static bool GetKey(KeyCode key) => Held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => Held.Contains(key) && !Last.Contains(key);
    /// <summary>
    /// Unity throws ArgumentException for an axis name not set up in its input settings; here any
    /// name other than "Mouse X" returns the Y mouse value.
    /// </summary>
    public static float GetAxis(string axisName) => axisName == "Mouse X" ? MouseX : MouseY;
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float timeScale = 1f;
}

public enum CursorLockMode
{
    None, Locked
}

public static class Cursor
{
    public static CursorLockMode lockState;
}

public class SerializeField : Attribute
{
}

public class HeaderAttribute(string header) : Attribute;

public class RangeAttribute(float min, float max) : Attribute;
