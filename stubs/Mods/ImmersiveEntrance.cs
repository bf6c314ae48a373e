// Stand-in for the ImmersiveEntrance mod (see-through door portals at the entrances); only what GarneBex uses.
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using UnityEngine;

namespace com.github.zehsteam.ImmersiveEntrance
{
    [BepInPlugin("com.github.zehsteam.ImmersiveEntrance", "ImmersiveEntrance", "1.0.0")]
    public class ImmersiveEntrancePlugin : BaseUnityPlugin
    {
    }

    public class EntranceObjects
    {
        public bool IsOutside;
        public GameObject DoorLeft, DoorRight, ViewBlocker;
    }

    public class PortalEntrance
    {
        public EntranceObjects EntranceObjects { get; set; }
        public EntranceTeleport EntranceTeleport { get; set; }
    }

    public class PortalSettings
    {
        public Vector3 PivotPositionOffset { get; set; }
    }
}

namespace com.github.zehsteam.ImmersiveEntrance.Helpers
{
    public static class EntranceObjectsHelper
    {
        // The nearest active object named "ViewBlocker", or null.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GameObject GetViewBlocker(Transform visualDoorsContainer) =>
            Object.FindObjectsOfType<Transform>().Where(t => t.name == "ViewBlocker")
                .OrderBy(t => Vector3.Distance(t.position, visualDoorsContainer.position)).FirstOrDefault()?.gameObject;

        // A "ViewBlocker" anywhere below parent.
        static bool TryGetViewBlockerFromParent(Transform parent, out Transform result) =>
            (result = parent.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t != parent && t.name == "ViewBlocker")) != null;
    }
}

namespace com.github.zehsteam.ImmersiveEntrance.MonoBehaviours
{
    // Shows the other side of the entrance on a screen held by a pivot, both made in Awake as children.
    public class DoorPortal : MonoBehaviour
    {
        Transform _pivot;
        MeshRenderer _screen;

        public PortalEntrance MainEntrance { get; set; }
        public PortalSettings PortalSettings { get; set; } = new();
        // The fraction cut off each edge of the screen.
        public (float Left, float Right, float Bottom, float Top) ScreenCrop { get; private set; }

        void Awake()
        {
            _pivot = new GameObject("Pivot").transform;
            _pivot.SetParent(transform, false);
            _screen = new GameObject("Screen", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            _screen.transform.SetParent(_pivot, false);
        }

        public void SetScreenCrop(float left, float right, float bottom, float top) => ScreenCrop = (left, right, bottom, top);

        // The pivot goes between the doors, moved by PivotPositionOffset, facing the entrance point.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDynamicPivot()
        {
            var doors = MainEntrance.EntranceObjects;
            var center = (doors.DoorLeft.transform.position + doors.DoorRight.transform.position) / 2f + PortalSettings.PivotPositionOffset;
            _pivot.SetPositionAndRotation(center, Quaternion.LookRotation(MainEntrance.EntranceTeleport.entrancePoint.position - center, Vector3.up));
        }
    }
}
