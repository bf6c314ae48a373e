using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AI;

namespace GarneBex;

/// <summary>
///   When a mesh that is marked as not readable is baked into a nav mesh, Unity logs an error for
///   every copy of it and leaves it out of the bake. Such meshes are left out here before the bake,
///   so nothing is lost and each is reported once.
/// </summary>
internal static class NavMeshSourceFix
{
    internal static void Apply(Harmony h)
    {
        var leaveOut = new HarmonyMethod(typeof(NavMeshSourceFix), nameof(LeaveOutUnreadable));
        // Takes every overload of these three bakes that has a List<NavMeshBuildSource> named
        // "sources". Harmony binds the prefix's argument by that name.
        var bakes = AccessTools.GetDeclaredMethods(typeof(NavMeshBuilder))
            .Where(method => method.Name == "BuildNavMeshData" || method.Name == "UpdateNavMeshData" ||
                             method.Name == "UpdateNavMeshDataAsync")
            .Where(method => method.GetParameters().Any(parameter =>
                parameter.Name == "sources" && parameter.ParameterType == typeof(List<NavMeshBuildSource>)))
            .ToList();

        foreach (var bake in bakes)
        {
            h.Patch(bake, prefix: leaveOut);
        }

        if (bakes.Count == 0)
        {
            Plugin.Log.LogWarning("NavMeshSourceFix: Unity's nav mesh bake methods weren't found, so nothing changed");
        }
    }

    private static void LeaveOutUnreadable(List<NavMeshBuildSource> sources)
    {
        if (sources == null)
        {
            return;
        }

        // removed counts every copy left out. New holds only names not logged before, so a bake
        // with nothing new logs nothing.
        var removed = sources.RemoveAll(CantBeRead);
        if (New.Count == 0)
        {
            return;
        }

        Plugin.Log.LogInfo(
            $"NavMeshSourceFix: left {removed} models out of a nav mesh bake, as Unity does with meshes it can't read, now without an error for each: {string.Join(", ", New.Take(8))}{(New.Count > 8 ? " and more" : "")}");
        // Reported keeps names for the whole process, so each mesh name is logged at most once;
        // meshes sharing a name count as one.
        New.Clear();
    }

    private static bool CantRead(NavMeshBuildSource source)
    {
        // Only mesh sources whose object is a non-readable Mesh are removed; other shapes stay.
        if (source.shape != NavMeshBuildSourceShape.Mesh || !(source.sourceObject is Mesh mesh) || mesh.isReadable)
        {
            return false;
        }

        if (Reported.Add(mesh.name))
        {
            New.Add(mesh.name);
        }

        return true;
    }

    /// <summary>
    /// Cached so RemoveAll doesn't allocate a delegate on each bake.
    /// </summary>
    private static readonly Predicate<NavMeshBuildSource> CantBeRead = CantRead;
    private static readonly HashSet<string> Reported = new();
    private static readonly List<string> New = new();
}
