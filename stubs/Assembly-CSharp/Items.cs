// Stand-in for the game's items, scan nodes, ship teleporter, entrances and music (Assembly-CSharp); only what GarneBex uses.
using System.Collections;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
    public int minValue, maxValue;
    public bool disallowUtilitySlot;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public bool isHeld, isHeldByEnemy, hasHitGround, isInShipRoom, isInElevator, isInFactory = true;
    public Vector3 startFallingPosition, targetFloorPosition;
    public float fallTime;

    // An item starts out resting where it lies.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Start()
    {
        startFallingPosition = targetFloorPosition = transform.position;
        fallTime = 1f;
        hasHitGround = true;
    }

    // Throws on an item without a scan node, as the game does.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetScrapValue(int setValueTo)
    {
        scrapValue = setValueTo;
        var node = GetComponentInChildren<ScanNodeProperties>();
        node.subText = $"Value: ${setValueTo}";
        node.scrapValue = setValueTo;
    }

    // No physics here: the item lands where it starts.
    public Vector3 GetItemFloorPosition(Vector3 startPosition = default) => startPosition == Vector3.zero ? transform.position : startPosition;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText, subText;
    public int nodeType, minRange, maxRange, creatureScanID, scrapValue;
    public bool requiresLineOfSight;
}

public class DeadBodyInfo : MonoBehaviour
{
}

public class ManualCameraRenderer : MonoBehaviour
{
    public PlayerControllerB targetedPlayer;
}

public class EntranceTeleport : NetworkBehaviour
{
    public Transform entrancePoint;
}

public class ShipTeleporter : NetworkBehaviour
{
    public Transform teleporterPosition;

    // Beams the player on the map screen to the pad: a dead one's body, if any, or the living player.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator beamUpPlayer()
    {
        yield return null;
        var player = StartOfRound.Instance.mapScreen.targetedPlayer;
        if (player == null) yield break;
        yield return null;
        var beamed = !player.isPlayerDead ? player.transform : player.deadBody != null ? player.deadBody.transform : null;
        if (beamed != null) beamed.position = teleporterPosition.position;
    }
}

public class SoundManager : MonoBehaviour
{
    public AudioClip[] DaytimeMusic, EveningMusic;
    public AudioSource musicSource;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayRandomOutsideMusic(bool eveningMusic = false)
    {
        var clips = eveningMusic ? EveningMusic : DaytimeMusic;
        if (clips.Length == 0) return;
        musicSource.clip = clips[System.Random.Shared.Next(clips.Length)];
        musicSource.Play();
    }
}
