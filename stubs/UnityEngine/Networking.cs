// Stand-in for Unity's web requests (UnityEngine.Networking): requests hold their download handler; nothing is fetched.
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine.Networking;

public class DownloadHandler : IDisposable
{
    internal byte[] bytes;
    public byte[] data => GetData();
    protected virtual byte[] GetData() => bytes;
    public virtual void Dispose() => bytes = null;
}

public class DownloadHandlerAudioClip : DownloadHandler
{
    // A mono 16-bit clip made from the downloaded bytes.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static AudioClip GetContent(UnityWebRequest www) =>
        AudioClip.Create(Path.GetFileNameWithoutExtension(www.url), (www.downloadHandler.data?.Length ?? 0) / 2, 1, 44100, false);
}

public class UnityWebRequest : IDisposable
{
    public string url;
    public DownloadHandler downloadHandler;
    public UnityWebRequest(string url) => this.url = url;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
    {
        downloadHandler?.Dispose();
        downloadHandler = null;
    }
}
