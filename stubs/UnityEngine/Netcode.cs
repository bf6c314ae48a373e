// Stand-in for Unity's Netcode for GameObjects (Unity.Netcode): one process is the whole session, so named messages reach their handlers at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode;

public class NetworkBehaviour : MonoBehaviour
{
    public bool IsServer { get; set; }
    public bool IsSpawned { get; set; }
}

public class NetworkObject : MonoBehaviour
{
    public uint GlobalObjectIdHash;
}

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager Singleton { get; private set; }
    public CustomMessagingManager CustomMessagingManager { get; private set; }

    void Awake()
    {
        Singleton = this;
        CustomMessagingManager = new CustomMessagingManager();
    }
}

public enum NetworkDelivery { Unreliable, ReliableSequenced }

public class CustomMessagingManager
{
    public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

    readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new();

    public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => handlers[name] = callback;

    // Sent from the server (client id 0).
    public void SendNamedMessageToAll(string messageName, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
    {
        // The handler runs at once and networkDelivery is ignored; Netcode sends the message over
        // its network transport instead.
        if (handlers.TryGetValue(messageName, out var handler)) handler(0, new FastBufferReader(messageStream, Allocator.Temp));
    }
}

public struct FastBufferWriter : IDisposable
{
    readonly MemoryStream stream;
    readonly int size;

    public FastBufferWriter(int size, Allocator allocator)
    {
        stream = new MemoryStream();
        this.size = size;
    }

    public byte[] ToArray() => stream.ToArray();
    public void Dispose() => stream.Dispose();

    public void WriteValueSafe<T>(in T value) where T : unmanaged
    {
        var bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(in value));
        if (stream.Length + bytes.Length > size) throw new OverflowException("Writing past the end of the buffer");
        stream.Write(bytes);
    }
}

public struct FastBufferReader : IDisposable
{
    readonly MemoryStream stream;

    public FastBufferReader(byte[] buffer, Allocator allocator) => stream = new MemoryStream(buffer);
    public FastBufferReader(FastBufferWriter writer, Allocator allocator) : this(writer.ToArray(), allocator) { }

    public void Dispose() => stream.Dispose();

    public void ReadValueSafe<T>(out T value) where T : unmanaged
    {
        value = default;
        var bytes = MemoryMarshal.AsBytes(new Span<T>(ref value));
        if (stream.Read(bytes) < bytes.Length) throw new OverflowException("Reading past the end of the buffer");
    }
}

public enum NetworkPrefabOverride { None, Prefab, Hash }

public class NetworkPrefab
{
    public NetworkPrefabOverride Override;
    public GameObject Prefab, OverridingTargetPrefab;
    public uint SourceHashToOverride;

    /// <summary>
    /// For the Prefab override Netcode takes the hash of the source prefab being overridden, but
    /// this stub takes the hash of Prefab.
    /// </summary>
    public uint SourcePrefabGlobalObjectIdHash => Override switch
    {
        NetworkPrefabOverride.Hash => SourceHashToOverride,
        _ => HashOf(Prefab),
    };

    static uint HashOf(GameObject prefab) => prefab != null && prefab.TryGetComponent<NetworkObject>(out var n) ? n.GlobalObjectIdHash : 0;
}

public class NetworkPrefabs
{
    public List<NetworkPrefab> m_Prefabs = new();
    public IReadOnlyList<NetworkPrefab> Prefabs => m_Prefabs;
    public Dictionary<uint, NetworkPrefab> NetworkPrefabOverrideLinks = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddPrefabRegistration(NetworkPrefab networkPrefab)
    {
        var prefab = networkPrefab.Override == NetworkPrefabOverride.None ? networkPrefab.Prefab : networkPrefab.OverridingTargetPrefab;
        if (prefab == null || !prefab.TryGetComponent<NetworkObject>(out _))
        {
            Debug.LogError($"NetworkPrefab \"{prefab?.name}\" has no NetworkObject and is ignored.");
            return false;
        }
        var hash = networkPrefab.SourcePrefabGlobalObjectIdHash;
        if (NetworkPrefabOverrideLinks.ContainsKey(hash))
        {
            Debug.LogError($"NetworkPrefab \"{prefab.name}\" has a duplicate GlobalObjectIdHash {hash} and is ignored.");
            return false;
        }
        m_Prefabs.Add(networkPrefab);
        NetworkPrefabOverrideLinks[hash] = networkPrefab;
        return true;
    }
}
