/*
 * Wraps the teleporter's beam-up coroutine. Once the beam finishes, a dead player with no body
 * gets the BloodVFX head object tied to them moved onto the ship's teleporter pad as a ship item.
 * The head is found by scanning all grabbable objects and matching the head's Tag.Slot value to
 * the player's client id. The Tag property and Slot field are looked up by reflection from the
 * first head seen and cached in static fields for later beams. A separate Start postfix bars every
 * such head from the utility slot.
 */
using System;
using System.Collections;
using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace GarneBex;

/// <summary>
///   When the teleporter beams up a dead player who has no body left, BloodVFX's head of that player
///   stays behind. It's put on the ship's teleporter pad instead, and kept out of the utility slot.
/// </summary>
[HarmonyPatch]
internal static class GibHeadFix
{
    private const string HeadType = "Y4NGZCompany.Experience.BloodFX.BloodFXHeadBody";

    private static PropertyInfo _tag;
    private static FieldInfo _slot;
    private static bool _noSlotWarned;

    private static bool IsHead(GrabbableObject item) => item != null && item.GetType().FullName == HeadType;

    [HarmonyPatch(typeof(GrabbableObject), "Start")]
    [HarmonyPostfix]
    private static void KeepOutOfUtilitySlot(GrabbableObject __instance)
    {
        if (IsHead(__instance) && __instance.itemProperties != null)
        {
            __instance.itemProperties.disallowUtilitySlot = true;
        }
    }

    [HarmonyPatch(typeof(ShipTeleporter), "beamUpPlayer")]
    [HarmonyPostfix]
    private static void BeamHeadToo(ShipTeleporter __instance, ref IEnumerator __result)
    {
        __result = BeamHeadAfter(__instance, __result);
    }

    private static IEnumerator BeamHeadAfter(ShipTeleporter teleporter, IEnumerator beam)
    {
        var round = StartOfRound.Instance;
        // The target is read before the original coroutine runs, so the head that is matched
        // belongs to the player targeted when the beam began.
        var player = round != null && round.mapScreen != null ? round.mapScreen.targetedPlayer : null;

        // Each step of the original beam is passed through unchanged, so the head is only handled
        // after the whole beam has finished.
        while (beam.MoveNext())
        {
            yield return beam.Current;
        }

        if (player == null || !player.isPlayerDead || player.deadBody != null)
        {
            yield break;
        }

        try
        {
            var head = HeadOf(player);
            // A head that a player is carrying, or that an enemy holds, is left where it is.
            if (head == null || head.isHeld || head.isHeldByEnemy)
            {
                yield break;
            }

            PutOnPad(head, teleporter);
            Plugin.Log.LogInfo($"GibHeadFix: beamed {player.playerUsername}'s head up to the ship");
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"GibHeadFix: couldn't beam the head up: {e.Message}");
        }
    }

    private static GrabbableObject HeadOf(PlayerControllerB player)
    {
        var clientId = (int)player.playerClientId;
        foreach (var item in UnityEngine.Object.FindObjectsOfType<GrabbableObject>())
        {
            if (!IsHead(item))
            {
                continue;
            }

            // Without a Slot field nothing can be matched, so null is returned on every call; the
            // warning shows only once.
            if (_slot == null)
            {
                _tag = AccessTools.Property(item.GetType(), "Tag");
                _slot = _tag != null ? AccessTools.Field(_tag.PropertyType, "Slot") : null;
                if (_slot == null)
                {
                    if (!_noSlotWarned)
                    {
                        Plugin.Log.LogWarning("GibHeadFix: BloodVFX's head no longer says whose head it is; heads aren't beamed up");
                    }

                    _noSlotWarned = true;
                    return null;
                }
            }

            // For example, a player with client id 2 gets the head whose Tag.Slot is 2.
            if ((int)_slot.GetValue(_tag.GetValue(item)) == clientId)
            {
                return item;
            }
        }

        return null;
    }

    private static void PutOnPad(GrabbableObject head, ShipTeleporter teleporter)
    {
        var round = StartOfRound.Instance;
        var ship = round.elevatorTransform;
        var pad = teleporter.teleporterPosition.position;

        head.transform.SetParent(ship, true);
        head.transform.position = pad;
        head.startFallingPosition = ship.InverseTransformPoint(pad);
        head.targetFloorPosition = ship.InverseTransformPoint(head.GetItemFloorPosition(pad));
        head.fallTime = 0f;
        head.hasHitGround = false;
        // The ship's item count goes up only for a head that was not already counted as being in
        // the ship room.
        if (!head.isInShipRoom)
        {
            round.currentShipItemCount++;
        }

        head.isInElevator = true;
        head.isInShipRoom = true;
        head.isInFactory = false;
    }
}
