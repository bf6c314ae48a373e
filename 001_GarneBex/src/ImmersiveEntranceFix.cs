using System;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace GarneBex;

/// <summary>
/// Makes ImmersiveEntrance's door portals work on modded moons and interiors.
///
/// The view blocker lookup keeps a blocker found near the doors. When there is none, it falls back
/// to the one found under the doors' parent. It is cleared where the doors hold a <c>WallDoor</c>.
/// The portal's dynamic pivot is replaced by one fitted to the measured door meshes. The screen is
/// grown and cropped to cover the doorway. Vanilla outside doors keep ImmersiveEntrance's own
/// placement.
/// </summary>
internal static class ImmersiveEntranceFix
{
    const string ImmersiveEntrance = "com.github.zehsteam.ImmersiveEntrance";

    /// <summary>Outside doors on levels up to this ID keep ImmersiveEntrance's own placement.</summary>
    const int LastVanillaLevelId = 12;

    /// <summary>How far the found view blocker may be from the doors' container and still be kept.</summary>
    const float MaxPlaneDistance = 5f;

    /// <summary>Doors measured larger than this on either axis are left to ImmersiveEntrance's own sizing.</summary>
    const float MaxDoorSize = 6f;

    /// <summary>A doors container holding a child by this name gets no view blocker.</summary>
    const string MuseumDoorPart = "WallDoor";

    internal static void Apply(Harmony h)
    {
        // Without ImmersiveEntrance loaded, or with no instance, nothing is patched and the rest
        // of this class stays unused.
        if (!Chainloader.PluginInfos.TryGetValue(ImmersiveEntrance, out var info) || info.Instance == null)
            return;

        // The types are looked up by name in ImmersiveEntrance's own assembly, so this needs no
        // compile-time reference to it.
        var assembly = info.Instance.GetType().Assembly;
        var helper = assembly.GetType("com.github.zehsteam.ImmersiveEntrance.Helpers.EntranceObjectsHelper", false);
        var door = assembly.GetType("com.github.zehsteam.ImmersiveEntrance.MonoBehaviours.DoorPortal", false);

        var getViewBlocker = AccessTools.Method(helper, "GetViewBlocker");
        var blockerFromParent = AccessTools.Method(helper, "TryGetViewBlockerFromParent");
        var setPivot = AccessTools.Method(door, "SetDynamicPivot");

        // All three members must resolve. Patching only some of them would leave the lookup and
        // the pivot fitted by different rules.
        if (getViewBlocker == null || blockerFromParent == null || setPivot == null)
        {
            Plugin.Log.LogWarning("ImmersiveEntranceFix: ImmersiveEntrance's layout changed, skipping");
            return;
        }

        // The delegate must be bound before the postfix is patched in, because the postfix calls
        // it.
        _tryGetViewBlocker = AccessTools.MethodDelegate<TryGetViewBlocker>(blockerFromParent);
        h.Patch(getViewBlocker,
            postfix: new HarmonyMethod(typeof(ImmersiveEntranceFix), nameof(FindPlaneBesideDoors)));
        h.Patch(setPivot,
            prefix: new HarmonyMethod(typeof(ImmersiveEntranceFix), nameof(FitScreenToDoor)));

        Plugin.Log.LogInfo("ImmersiveEntranceFix: door portals work on modded moons and interiors");
    }

    // A delegate over ImmersiveEntrance's private TryGetViewBlockerFromParent.
    private delegate bool TryGetViewBlocker(Transform parent, out Transform result);

    static TryGetViewBlocker _tryGetViewBlocker;

    /// <summary>
    /// Keeps a view blocker found within <see cref="MaxPlaneDistance"/> of the doors. Otherwise it
    /// takes the one that ImmersiveEntrance finds under the doors' parent, if there is one.
    /// </summary>
    static void FindPlaneBesideDoors(Transform visualDoorsContainer, ref GameObject __result)
    {
        // Doors that hold a WallDoor get no view blocker.
        if (visualDoorsContainer.Find(MuseumDoorPart) != null)
        {
            // Setting the result to null overrides whatever ImmersiveEntrance found, even a
            // blocker that lies near the doors.
            __result = null;
            return;
        }

        // The distance limit is strict, so a blocker exactly 5 m away falls through to the parent
        // lookup.
        if (__result != null &&
            Vector3.Distance(__result.transform.position, visualDoorsContainer.position) < MaxPlaneDistance)
            return;

        var portal = visualDoorsContainer.parent;
        // When the doors have no parent or the parent lookup finds nothing, the original result is
        // kept, even if it lies far away.
        if (portal == null ||
            !_tryGetViewBlocker(portal, out var blocker))
            return;

        __result = blocker.gameObject;
    }

    /// <summary>
    /// Places the portal's pivot over the doors, facing away from the entrance point, at the view
    /// blocker's depth. It then grows and crops the screen to the measured doorway. Vanilla outside
    /// doors, portals with a pivot offset of their own, and doors that cannot be measured keep the
    /// original SetDynamicPivot.
    /// </summary>
    static bool FitScreenToDoor(Component __instance, Transform ____pivot, MeshRenderer ____screen)
    {
        // Returning true from this prefix runs the original SetDynamicPivot. Returning false
        // replaces it.
        var portal = Traverse.Create(__instance);
        var entrance = portal.Property("MainEntrance");
        var objects = entrance.Property("EntranceObjects");
        var outside = objects.Field("IsOutside").GetValue<bool>();

        // Vanilla moons have level IDs 0 to 12. Only their outside doors are left alone; inside
        // doors are still fitted.
        if (outside && StartOfRound.Instance.currentLevel.levelID <= LastVanillaLevelId)
            return true;

        // A portal with its own pivot offset is left as configured.
        if (portal.Property("PortalSettings").Property("PivotPositionOffset").GetValue<Vector3>()
            != Vector3.zero)
            return true;

        var doorLeft = objects.Field("DoorLeft").GetValue<GameObject>().transform;
        var doorRight = objects.Field("DoorRight").GetValue<GameObject>().transform;
        // Only child meshes named "DoorMesh..." that have a mesh are measured, so frames and
        // handles do not widen the doorway.
        var slabs = new[] { doorLeft, doorRight }
            .SelectMany(leaf => leaf.GetComponentsInChildren<MeshFilter>())
            .Where(filter => filter.name.StartsWith("DoorMesh") && filter.sharedMesh != null)
            .ToArray();
        if (slabs.Length == 0)
            return true;

        // The doors' origins are taken as the hinges. Their midpoint is the origin for all
        // measurements below.
        var hinges = (doorLeft.position + doorRight.position) / 2f;
        // The axis between the two doors runs across the doorway.
        var across = (doorRight.position - doorLeft.position).normalized;
        // Up is projected off the across axis so that up, across and the normal stay at right
        // angles, even on leaning doors.
        var up = Vector3.ProjectOnPlane(MostUprightAxis(slabs[0].transform), across).normalized;
        var slab = Measure(slabs, hinges, across, up);

        // Zero, negative or oversized extents mean the measurement is not plausible, so
        // ImmersiveEntrance's sizing runs instead.
        if (slab.width <= 0f || slab.width > MaxDoorSize ||
            slab.height <= 0f || slab.height > MaxDoorSize)
            return true;

        // The screen faces away from the entrance point.
        var normal = Vector3.Cross(across, up);
        // A positive dot product means the normal points toward the entrance point, so it is
        // flipped to face away.
        if (Vector3.Dot(entrance.Property("EntranceTeleport").GetValue<EntranceTeleport>().entrancePoint.position - hinges, normal) > 0f)
            normal = -normal;

        // The pivot sits over the doorway's center, at the view blocker's depth along the normal.
        var blocker = objects.Field("ViewBlocker").GetValue<GameObject>().transform;
        // Depth is the blocker's signed offset along the normal, measured from the hinge midpoint.
        var depth = Vector3.Dot(blocker.position - hinges, normal);
        var center = hinges + across * slab.center.x + up * slab.center.y + normal * depth;

        // LookRotation keeps the pivot's forward on the normal and its up on the door's up, which
        // tilts the screen with a leaning door.
        ____pivot.SetPositionAndRotation(center, Quaternion.LookRotation(normal, up));

        // Grow the screen until it covers the doorway on both axes.
        var size = ____screen.transform.lossyScale;
        // The factor is at least 1, so the screen is only ever grown. Example: a 2 x 3 m screen
        // and a 2.5 x 3.3 m door give max(1, 1.25, 1.1) = 1.25.
        var grow = Mathf.Max(1f, slab.width / size.x, slab.height / size.y);
        // The local scale is multiplied, so the world size grows by the same factor only while the
        // parents' scale stays unchanged in between.
        ____screen.transform.localScale *= grow;
        size *= grow;

        // Crop the part beyond the doorway equally from both ends of each axis.
        var x = CropFor(size.x, slab.width);
        var y = CropFor(size.y, slab.height);
        // Equal crops on both ends keep the visible part centered on the pivot.
        portal.Method("SetScreenCrop", x, x, y, y).GetValue();

        Plugin.Log.LogDebug(
            $"ImmersiveEntranceFix: {(outside ? "outside" : "inside")} door {slab.width:0.00} x {slab.height:0.00} m, " +
            $"leaning {Vector3.Angle(up, Vector3.up):0.0} degrees, screen behind the hinges by " +
            $"{depth:0.000} m at {blocker.name}, screen size {size.x:0.00}");

        // The original is skipped, so its dynamic pivot does not overwrite this placement.
        return false;
    }

    /// <summary>
    /// Picks the local axis whose world direction is closest to vertical, then flips it to point
    /// upward.
    /// </summary>
    static Vector3 MostUprightAxis(Transform slab) =>
        new[] { Vector3.right, Vector3.up, Vector3.forward }
            .Select(local => slab.TransformVector(local).normalized)
            .OrderByDescending(world => Mathf.Abs(world.y))
            .First() switch
        {
            var axis when axis.y >= 0f => axis,
            var axis => -axis
        };

    /// <summary>The fraction to remove from each end of a screen axis so that only <c>door</c> of it remains.</summary>
    static float CropFor(float screen, float door) => Mathf.Max(0f, (screen - door) / 2f / screen);

    /// <summary>
    /// The extent of the door meshes' bounding-box corners. It is measured across and up from the
    /// midpoint between the hinges.
    /// </summary>
    static Rect Measure(MeshFilter[] slabs, Vector3 hinges, Vector3 across, Vector3 up)
    {
        // Extremes start at the opposite limits, so the first corner sets all four. Callers always
        // pass at least one mesh.
        var left = float.MaxValue;
        var right = float.MinValue;
        var bottom = float.MaxValue;
        var top = float.MinValue;

        foreach (var slab in slabs)
        {
            var bounds = slab.sharedMesh.bounds;
            for (var corner = 0; corner < 8; corner++)
            {
                // Bits 0, 1 and 2 of the corner index choose -1 or +1 on x, y and z, covering all
                // 8 box corners.
                var local = new Vector3(
                    (corner & 1) * 2 - 1,
                    ((corner >> 1) & 1) * 2 - 1,
                    ((corner >> 2) & 1) * 2 - 1);
                // Corners are taken into world space, so the slab's rotation and scale count, and
                // then made relative to the hinges.
                var point = slab.transform.TransformPoint(
                    bounds.center + Vector3.Scale(bounds.extents, local)) - hinges;
                var side = Vector3.Dot(point, across);
                var height = Vector3.Dot(point, up);

                left = Mathf.Min(left, side);
                right = Mathf.Max(right, side);
                bottom = Mathf.Min(bottom, height);
                top = Mathf.Max(top, height);
            }
        }

        return Rect.MinMaxRect(left, bottom, right, top);
    }
}
