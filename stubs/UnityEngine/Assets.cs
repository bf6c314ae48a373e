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
        // Unity also decodes the pixels and accepts JPG data, for which this stub returns false.
        tex.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
        tex.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
        tex.isReadable = !markNonReadable;
        return true;
    }
}

public class Sprite : Object
{
    public Texture2D texture;
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
}

public class RenderTexture : Texture
{
    public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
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
}

public class Renderer : Component { }

public class MeshRenderer : Renderer { }

public class SpriteRenderer : Renderer
{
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
    /// <summary>
    /// The trigger stays true here, whereas a Unity Animator resets it once a transition uses it.
    /// </summary>
    public void SetTrigger(string name) { Check(); values[name] = true; }
}

public class AudioClip : Object
{
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new() { name = name };
}

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public void Play() { }
}

public class Collider : Component
{
    public bool isTrigger;
}

public class BoxCollider : Collider { }

public class MissingReferenceException(string message) : Exception(message);

public class AsyncOperation { }
