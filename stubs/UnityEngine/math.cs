// Plain stand-in for the Unity engine's math, which can't be had here: only the members that src/ and the
// example call, the math done for real.
using System;
using Num = System.Numerics;

namespace UnityEngine;

public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public static Vector3 right => new Vector3(1f, 0f, 0f);
    public static Vector3 forward => new Vector3(0f, 0f, 1f);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : new Vector3(0f, 0f, 0f);

    public void Normalize()
    {
        this = normalized;
    }

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
    public static Vector3 operator -(Vector3 a) => a * -1f;
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    internal Num.Vector3 ToNum() => new Num.Vector3(x, y, z);
}

public struct Quaternion
{
    readonly Num.Quaternion Value;

    Quaternion(Num.Quaternion value)
    {
        Value = value;
    }

    public static Quaternion identity => new Quaternion(Num.Quaternion.Identity);
    public static Quaternion AngleAxis(float angle, Vector3 axis) => new Quaternion(Num.Quaternion.CreateFromAxisAngle(Num.Vector3.Normalize(axis.ToNum()), angle * MathF.PI / 180f));
    public static Quaternion Inverse(Quaternion q) => new Quaternion(Num.Quaternion.Inverse(q.Value));
    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.Value * b.Value);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var r = Num.Vector3.Transform(v.ToNum(), q.Value);
        return new Vector3(r.X, r.Y, r.Z);
    }

    public static Quaternion FromToRotation(Vector3 from, Vector3 to)
    {
        var f = Num.Vector3.Normalize(from.ToNum());
        var t = Num.Vector3.Normalize(to.ToNum());
        var q = new Num.Quaternion(Num.Vector3.Cross(f, t), 1f + Num.Vector3.Dot(f, t));
        if (q.W < 1e-6f)
        {
            // opposite: half a turn about an axis across them
            q = new Num.Quaternion(Num.Vector3.Cross(f, MathF.Abs(f.X) < 0.9f ? Num.Vector3.UnitX : Num.Vector3.UnitY), 0f);
        }
        return new Quaternion(Num.Quaternion.Normalize(q));
    }
}

public static class Mathf
{
    // 2-D gradient noise: a unit gradient hashed from each lattice corner, blended smoothly, about 0..1.
    public static float PerlinNoise(float x, float y)
    {
        // Unity's Mathf.PerlinNoise uses its own gradients, so it can return a different value at
        // the same point; the terrain test computes its expected heights with this same function.
        int ix = (int)MathF.Floor(x);
        int iy = (int)MathF.Floor(y);
        float fx = x - ix;
        float fy = y - iy;
        float u = fx * fx * fx * (fx * (fx * 6f - 15f) + 10f);
        float v = fy * fy * fy * (fy * (fy * 6f - 15f) + 10f);
        float bottom = Blend(Gradient(ix, iy, fx, fy), Gradient(ix + 1, iy, fx - 1f, fy), u);
        float top = Blend(Gradient(ix, iy + 1, fx, fy - 1f), Gradient(ix + 1, iy + 1, fx - 1f, fy - 1f), u);
        return 0.5f + Blend(bottom, top, v) * 0.7071f;
    }

    static float Blend(float a, float b, float t) => a + (b - a) * t;

    static float Gradient(int ix, int iy, float dx, float dy)
    {
        uint h = (uint)(ix * 374761393 + iy * 668265263);
        h = (h ^ (h >> 13)) * 1274126177u;
        float angle = (h ^ (h >> 16)) * (2f * MathF.PI / uint.MaxValue);
        return MathF.Cos(angle) * dx + MathF.Sin(angle) * dy;
    }
}
