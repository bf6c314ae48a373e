/*
 * Makes calls to DownloadHandlerAudioClip.GetContent and UnityWebRequest.Dispose hold one shared
 * lock when they come from any thread other than the one that ran Apply, so those calls run one at
 * a time, while the main thread passes straight through.
 */
using System.Threading;
using HarmonyLib;
using UnityEngine.Networking;

namespace GarneBex;

/// <summary>
///   Sound clips made from downloads on worker threads take turns, one at a time.
/// </summary>
internal static class AudioThreadFix
{
    private static Thread _mainThread;
    private static int _reported;

    internal static void Apply(Harmony h)
    {
        // Apply must run on the main thread, since TakeTurn lets the thread recorded here through
        // without the lock.
        _mainThread = Thread.CurrentThread;
        var takeTurn = new HarmonyMethod(typeof(AudioThreadFix), nameof(TakeTurn));
        var giveTurn = new HarmonyMethod(typeof(AudioThreadFix), nameof(GiveTurn));
        h.Patch(AccessTools.Method(typeof(DownloadHandlerAudioClip), "GetContent"),
            prefix: takeTurn, finalizer: giveTurn);
        h.Patch(AccessTools.Method(typeof(UnityWebRequest), "Dispose"),
            prefix: takeTurn, finalizer: giveTurn);
    }

    private static void TakeTurn(out bool __state)
    {
        __state = Thread.CurrentThread != _mainThread;
        if (!__state)
        {
            return;
        }

        // Exchange returns 0 only to the first caller, so the notice is logged once even if
        // several threads race here.
        if (Interlocked.Exchange(ref _reported, 1) == 0)
        {
            Plugin.Log.LogInfo("AudioThreadFix: sound clips are being made on worker threads, so they now take turns");
        }

        Monitor.Enter(Turn);
    }

    /// <summary>
    /// A finalizer runs even when the patched method throws, so the lock taken in TakeTurn is
    /// released on that path too; __state limits the release to calls that took the lock.
    /// </summary>
    private static void GiveTurn(bool __state)
    {
        if (__state)
        {
            Monitor.Exit(Turn);
        }
    }

    private static readonly object Turn = new();
}
