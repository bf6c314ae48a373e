/*
 * Before an item's scrap value is set, checks the item and its children for a ScanNodeProperties.
 * If none is found, it adds a child GameObject with a trigger BoxCollider and a scan node named
 * after the item, and logs each distinct name once.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace GarneBex;

/// <summary>
///   Gives an item that has no scan node one of its own when its scrap value is set.
/// </summary>
[HarmonyPatch(typeof(GrabbableObject), nameof(GrabbableObject.SetScrapValue))]
internal static class ScanNodeFix
{
    private const int ScanNodeLayer = 22;
    private const int ScrapNodeType = 2;
    private const int MinRange = 1;
    private const int MaxRange = 13;

    [HarmonyPrefix]
    private static void AddMissingNode(GrabbableObject __instance)
    {
        if (__instance.GetComponentInChildren<ScanNodeProperties>() != null)
        {
            return;
        }

        var go = new GameObject("ScanNode") { layer = ScanNodeLayer };
        // Passing false keeps the child's local position at zero, so the node sits at the item's
        // origin.
        go.transform.SetParent(__instance.transform, false);
        go.AddComponent<BoxCollider>().isTrigger = true;
        var node = go.AddComponent<ScanNodeProperties>();
        // Falls back to the GameObject's name when the item has no itemProperties.
        node.headerText = __instance.itemProperties != null ? __instance.itemProperties.itemName : __instance.name;
        node.nodeType = ScrapNodeType;
        node.minRange = MinRange;
        node.maxRange = MaxRange;
        node.requiresLineOfSight = true;
        node.creatureScanID = -1;

        if (Reported.Add(node.headerText))
        {
            Plugin.Log.LogInfo($"ScanNodeFix: '{node.headerText}' had no scan node, so it got one");
        }
    }

    private static readonly HashSet<string> Reported = new();
}
