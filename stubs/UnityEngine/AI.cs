// Stand-in for Unity's navigation (UnityEngine.AI): agents and nav mesh bakes over build sources; no mesh is really built.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.AI;

public class NavMeshAgent : Behaviour
{
    public bool isOnNavMesh;

    // There is no path finding, so an agent on the mesh reaches its target at once.
    public bool SetDestination(Vector3 target)
    {
        if (!isOnNavMesh)
        {
            Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
            return false;
        }
        transform.position = target;
        return true;
    }
}

public enum NavMeshBuildSourceShape { Mesh, Box }

public struct NavMeshBuildSource
{
    public NavMeshBuildSourceShape shape;
    public Object sourceObject;
}

public struct NavMeshBuildSettings
{
}

public class NavMeshData : Object
{
    public int sourceCount;
}

public static class NavMeshBuilder
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation)
    {
        var data = new NavMeshData();
        Bake(data, sources);
        return data;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
    {
        Bake(data, sources);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
    {
        Bake(data, sources);
        return new AsyncOperation();
    }

    // An unreadable mesh is logged and left out, as Unity does; the rest count into the data.
    static void Bake(NavMeshData data, List<NavMeshBuildSource> sources)
    {
        var count = 0;
        foreach (var source in sources)
        {
            if (source.shape == NavMeshBuildSourceShape.Mesh && source.sourceObject is Mesh mesh && !mesh.isReadable)
                Debug.LogError($"RuntimeNavMeshBuilder: Source mesh {mesh.name} does not allow read access. This will work in playmode in the editor but not in player");
            else
                count++;
        }
        data.sourceCount = count;
    }
}
