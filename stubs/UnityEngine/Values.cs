// Stand-in for Unity's value types and static services (UnityEngine): vectors, Quaternion, Color, Rect, Bounds, Mathf, Time, Screen, Application, Debug.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => default;
    public static Vector2 one => new(1f, 1f);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => default;
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 up => new(0f, 1f, 0f);
    public static Vector3 right => new(1f, 0f, 0f);
    public static Vector3 forward => new(0f, 0f, 1f);

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public static float Dot(Vector3 lhs, Vector3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
    public static Vector3 Cross(Vector3 lhs, Vector3 rhs) => new(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static float Angle(Vector3 from, Vector3 to)
    {
        var d = MathF.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
        return d < 1e-15f ? 0f : MathF.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
    }
    public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
    {
        var n = Dot(planeNormal, planeNormal);
        return n < float.Epsilon ? vector : vector - planeNormal * (Dot(vector, planeNormal) / n);
    }
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new(0f, 0f, 0f, 1f);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var u = new Vector3(q.x, q.y, q.z);
        return 2f * Vector3.Dot(u, v) * u + (q.w * q.w - u.sqrMagnitude) * v + 2f * q.w * Vector3.Cross(u, v);
    }

    public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        var f = forward.normalized;
        if (f == Vector3.zero) return identity;
        var r = Vector3.Cross(upwards, f);
        if (r.sqrMagnitude < 1e-10f) r = Vector3.Cross(MathF.Abs(f.y) < 0.9f ? Vector3.up : Vector3.forward, f);
        r = r.normalized;
        var u = Vector3.Cross(f, r);
        // Rotation matrix with columns r, u, f, turned into a quaternion.
        float t = r.x + u.y + f.z, s;
        if (t > 0f) { s = MathF.Sqrt(t + 1f) * 2f; return new((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4f); }
        if (r.x > u.y && r.x > f.z) { s = MathF.Sqrt(1f + r.x - u.y - f.z) * 2f; return new(s / 4f, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s); }
        if (u.y > f.z) { s = MathF.Sqrt(1f + u.y - r.x - f.z) * 2f; return new((u.x + r.y) / s, s / 4f, (f.y + u.z) / s, (f.x - r.z) / s); }
        s = MathF.Sqrt(1f + f.z - r.x - u.y) * 2f;
        return new((f.x + r.z) / s, (f.y + u.z) / s, s / 4f, (r.y - u.x) / s);
    }
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1f) { }
    public static Color white => new(1f, 1f, 1f);
    public static bool operator ==(Color x, Color y) => (x.r - y.r) * (x.r - y.r) + (x.g - y.g) * (x.g - y.g) + (x.b - y.b) * (x.b - y.b) + (x.a - y.a) * (x.a - y.a) < 1e-10f;
    public static bool operator !=(Color x, Color y) => !(x == y);
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new(xmin, ymin, xmax - xmin, ymax - ymin);
    public Vector2 center => new(x + width / 2f, y + height / 2f);
}

public struct Bounds
{
    public Vector3 center, extents;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size / 2f; }
}

public class RectOffset
{
    public int left, right, top, bottom;
    public RectOffset() { }
    public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    public int horizontal => left + right;
}

/// <summary>
/// Only three anchors, numbered 0 to 2 here, while in Unity MiddleLeft is 3 and MiddleRight is 5,
/// so casts to int differ.
/// </summary>
public enum TextAnchor { UpperLeft, MiddleLeft, MiddleRight }

public static class Mathf
{
    public const float PI = MathF.PI, Rad2Deg = 180f / PI, Epsilon = float.Epsilon;
    public static float Max(float a, float b) => a > b ? a : b;
    public static float Max(params float[] values) => values.Length == 0 ? 0f : values.Max();
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Min(float a, float b) => a < b ? a : b;
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Abs(float f) => MathF.Abs(f);
    // Halves round to even, as in Unity.
    public static int RoundToInt(float f) => (int)MathF.Round(f);
    public static bool Approximately(float a, float b) => Abs(b - a) < Max(1e-6f * Max(Abs(a), Abs(b)), Epsilon * 8f);
}

public static class Time
{
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// Read live from a stopwatch, so it changes between two reads in the same step, unlike Unity,
    /// which keeps the value fixed for the whole frame.
    /// </summary>
    public static float unscaledTime => (float)clock.Elapsed.TotalSeconds;
}

public static class Screen
{
    /// <summary>
    /// A fixed, writable 1080 here, while Unity's Screen.height is read-only and reports the real
    /// window height.
    /// </summary>
    public static int height = 1080;
}

public static class Application
{
    /// <summary>
    /// A writable folder under the system temp path, unlike Unity's read-only per-product data
    /// folder.
    /// </summary>
    public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent-data");
}

public static class Debug
{
    /// <summary>
    /// Writes straight to the console with the '[Error  : Unity Log]' prefix the tests search for,
    /// instead of going through Unity's log handlers. LogException prints the exception's text
    /// through the same path.
    /// </summary>
    public static void LogError(object message) => Console.WriteLine($"[Error  : Unity Log] {message}");
    public static void LogException(Exception exception) => LogError(exception);
}
