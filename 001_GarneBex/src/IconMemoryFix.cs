/*
 * Redirects RuntimeIcons' image decoding so that each icon texture is loaded with markNonReadable
 * set, and logs how many icons that covered and roughly how many bytes. Apply patches at once if
 * the RuntimeIcons assembly is already loaded; otherwise it waits on AppDomain.AssemblyLoad and
 * unsubscribes when that assembly arrives. Inside CreateSprite(byte[]), the transpiler swaps each
 * call to ImageConversion.LoadImage(Texture2D, byte[]) for the local LoadImage. That method adds
 * to two static totals, which the LoadOverrides postfix reports.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace GarneBex;

internal static class IconMemoryFix
{
    /// <summary>
    /// Kept so that patching can still happen later, from the AssemblyLoad handler.
    /// </summary>
    private static Harmony _harmony;
    private static int _icons;
    private static long _bytes;

    internal static void Apply(Harmony h)
    {
        _harmony = h;

        // If RuntimeIcons is already there, patch it now; if not, wait for it to be loaded.
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (IsRuntimeIcons(assembly))
            {
                Patch(assembly);
                return;
            }
        }

        AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
    }

    private static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
    {
        try
        {
            if (!IsRuntimeIcons(args.LoadedAssembly))
            {
                return;
            }

            // Unsubscribing here means later assembly loads no longer run this check.
            AppDomain.CurrentDomain.AssemblyLoad -= OnAssemblyLoad;
            Patch(args.LoadedAssembly);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"IconMemoryFix failed: {e.Message}");
        }
    }

    private static bool IsRuntimeIcons(Assembly assembly) => assembly.GetName().Name == "RuntimeIcons";

    private static void Patch(Assembly runtimeIcons)
    {
        var spriteUtils = runtimeIcons.GetType("RuntimeIcons.Utils.SpriteUtils", false);
        var createSprite = spriteUtils == null
            ? null
            : AccessTools.Method(spriteUtils, "CreateSprite", new[] { typeof(byte[]) });
        if (createSprite == null)
        {
            Plugin.Log.LogWarning("IconMemoryFix: RuntimeIcons layout changed, skipping");
            return;
        }

        _harmony.Patch(createSprite,
            transpiler: new HarmonyMethod(typeof(IconMemoryFix), nameof(LoadWithoutRamCopy)));

        var registry = runtimeIcons.GetType("RuntimeIcons.RuntimeIcons", false);
        var loadOverrides = registry == null ? null : AccessTools.Method(registry, "LoadOverrides");
        // Without LoadOverrides the sprite patch still applies; only the summary log is lost.
        if (loadOverrides != null)
        {
            _harmony.Patch(loadOverrides,
                postfix: new HarmonyMethod(typeof(IconMemoryFix), nameof(Report)));
        }
    }

    /// <summary>Loads the icons without keeping a copy of each one in system memory.</summary>
    private static System.Collections.Generic.IEnumerable<CodeInstruction> LoadWithoutRamCopy(
        System.Collections.Generic.IEnumerable<CodeInstruction> code)
    {
        var loadImage = AccessTools.Method(typeof(ImageConversion), nameof(ImageConversion.LoadImage),
            new[] { typeof(Texture2D), typeof(byte[]) });
        var found = false;
        foreach (var instruction in code)
        {
            if (instruction.Calls(loadImage))
            {
                // The replacement has the same static parameters and bool return, so only the
                // operand changes and the stack stays as it was; every matching call is swapped,
                // not just the first.
                instruction.operand = AccessTools.Method(typeof(IconMemoryFix), nameof(LoadImage));
                found = true;
            }

            yield return instruction;
        }

        if (!found)
        {
            Plugin.Log.LogWarning("IconMemoryFix: RuntimeIcons layout changed, skipping");
        }
    }

    private static bool LoadImage(Texture2D texture, byte[] data)
    {
        // LoadImage(texture, data, markNonReadable): same as the call, but without the system memory copy.
        var loaded = ImageConversion.LoadImage(texture, data, true);
        if (loaded)
        {
            _icons++;
            // The estimate is width × height × 4 bytes, grown by a third when there are mipmaps: a
            // 128×128 icon with mipmaps adds 65536 × 4 / 3 = 87381, and without them 65536.
            _bytes += (long)texture.width * texture.height * 4 * (texture.mipmapCount > 1 ? 4 : 3) / 3;
        }
        return loaded;
    }

    private static void Report()
    {
        if (_icons > 0)
        {
            // Shifting _bytes right by 20 gives whole megabytes, so a total under 1 MB shows as 0.
            Plugin.Log.LogInfo(
                $"IconMemoryFix: {_icons} RuntimeIcons icons no longer keep a copy in RAM, about {_bytes >> 20} MB");
        }
    }
}
