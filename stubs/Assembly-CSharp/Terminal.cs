// Stand-in for the game's Terminal, its nodes and keywords, and UnlockableItem (Assembly-CSharp); only what GarneBex and the mod stand-ins use.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public class Terminal : NetworkBehaviour
{
    public TerminalNodesList terminalNodes;
    public RenderTexture playerScreenTexHighRes;
    public int groupCredits;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BeginUsingTerminal() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void QuitTerminal() { }
}

public class TerminalNodesList : ScriptableObject
{
    public TerminalKeyword[] allKeywords;
}

// -1 marks no ship unlockable, no moon to route to, no planet info.
public class TerminalNode : ScriptableObject
{
    public string displayText;
    public int itemCost, shipUnlockableID = -1, buyRerouteToMoon = -1, displayPlanetInfo = -1;
}

public class TerminalKeyword : ScriptableObject
{
    public string word;
    public TerminalNode specialKeywordResult;
    public CompatibleNoun[] compatibleNouns;
}

public class CompatibleNoun
{
    public TerminalNode result;
}

public class UnlockableItem
{
    public string unlockableName;
    public TerminalNode shopSelectionNode;
}

public class UnlockablesList : ScriptableObject
{
    public List<UnlockableItem> unlockables = new();
}
