// Stand-in for the game's PlayerControllerB (Assembly-CSharp); only what GarneBex and the mod stand-ins use.
using System.Runtime.CompilerServices;
using Unity.Netcode;

namespace GameNetcodeStuff;

public class PlayerControllerB : NetworkBehaviour
{
    public string playerUsername = "Player";
    public ulong playerClientId;
    public bool isPlayerDead;
    public DeadBodyInfo deadBody;
    public GrabbableObject[] ItemSlots = new GrabbableObject[4];

    // Two mod stand-ins patch this with transpilers.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DestroyItemInSlot(int itemSlot)
    {
        if (ItemSlots[itemSlot] == null) return;
        Destroy(ItemSlots[itemSlot].gameObject);
        ItemSlots[itemSlot] = null;
    }
}
