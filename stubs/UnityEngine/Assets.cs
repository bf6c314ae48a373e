// Stand-in for Unity's textures, meshes, renderers, animation, audio and colliders (UnityEngine); they hold values, nothing is drawn or played.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace UnityEngine;

public class Texture : Object
{
    public int width, height;
}

public class Texture2D : Texture
{
    public int mipmapCount = 1;
    public bool isReadable = true;
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
}

public static class ImageConversion
{
    public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

    // Reads the size from a PNG's IHDR chunk; other data is not an image this loader knows.
    public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
    {
        if (data == null || data.Length < 24 || BinaryPrimitives.ReadUInt64BigEndian(data) != 0x89504E470D0A1A0A) return false;
        tex.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
        tex.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
        tex.isReadable = !markNonReadable;
        return true;
    }
}

public class Sprite : Object
{
    public Texture2D texture;
    public Rect rect;
    public Vector2 pivot;
    public float pixelsPerUnit;
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
        new() { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
}

public class RenderTexture : Texture
{
    public int depth;
    public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    // Frees the GPU copy; there is none here.
    public void Release() { }
}

public class Mesh : Object
{
    public Bounds bounds;
    public bool isReadable = true;
}

public class MeshFilter : Component
{
    public Mesh sharedMesh;
    public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
}

public class Renderer : Component
{
    public bool enabled = true;
}

public class MeshRenderer : Renderer { }

public class SpriteRenderer : Renderer
{
    public Sprite sprite;
    public Color color = Color.white;
}

public class Animator : Behaviour
{
    readonly Dictionary<string, bool> values = new();

    void Check()
    {
        if (destroyed) throw new MissingReferenceException("The object of type 'Animator' has been destroyed but you are still trying to access it.");
    }

    public void SetBool(string name, bool value) { Check(); values[name] = value; }
    public bool GetBool(string name) { Check(); return values.GetValueOrDefault(name); }
    public void SetTrigger(string name) { Check(); values[name] = true; }
}

public class AudioClip : Object
{
    public int samples, channels, frequency;
    public float length => frequency == 0 ? 0f : (float)samples / frequency;
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
}

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = clip != null;
}

public class Collider : Component
{
    public bool enabled = true, isTrigger;
}

public class BoxCollider : Collider
{
    public Vector3 center, size = Vector3.one;
}

public class MissingReferenceException(string message) : Exception(message);

public class AsyncOperation
{
    public bool isDone = true;
}
