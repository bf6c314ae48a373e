// Stand-in for the RuntimeIcons mod (item icons, with overrides loaded from PNG files); only what GarneBex uses.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx;
using RuntimeIcons.Utils;
using UnityEngine;

namespace RuntimeIcons
{
    [BepInPlugin("RuntimeIcons", "RuntimeIcons", "1.0.0")]
    public class RuntimeIcons : BaseUnityPlugin
    {
        // Icons from the PNG files in the config folder's RuntimeIcons folder, by file name.
        public static Dictionary<string, Sprite> OverrideIcons = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadOverrides()
        {
            string folder = Path.Combine(Paths.ConfigPath, "RuntimeIcons");
            if (!Directory.Exists(folder)) return;
            foreach (var file in Directory.GetFiles(folder, "*.png"))
                OverrideIcons[Path.GetFileName(file)] = SpriteUtils.CreateSprite(File.ReadAllBytes(file));
        }
    }
}

namespace RuntimeIcons.Utils
{
    public static class SpriteUtils
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Sprite CreateSprite(byte[] data)
        {
            var texture = new Texture2D(2, 2);
            ImageConversion.LoadImage(texture, data);
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
