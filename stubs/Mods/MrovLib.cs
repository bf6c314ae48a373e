// Stand-in for the MrovLib mod (a library of terminal content types); only what GarneBex and the other stand-ins use.
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;

namespace MrovLib.ContentType;

[BepInPlugin("MrovLib", "MrovLib", "1.0.0")]
public class MrovLibPlugin : BaseUnityPlugin
{
}

public class BuyableThing
{
    public string Name { get; protected set; }
    public int Price { get; protected set; }
}

public class RelatedNodes
{
    public TerminalNode Node, NodeConfirm;
}

public class BuyableUnlockable : BuyableThing
{
    public RelatedNodes Nodes;
    public UnlockableItem Unlockable;

    // The price comes from the store node alone.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public BuyableUnlockable(Terminal terminal, RelatedNodes nodes)
    {
        Nodes = nodes;
        Unlockable = StartOfRound.Instance?.unlockablesList?.unlockables.ElementAtOrDefault(nodes.Node.shipUnlockableID);
        Name = Unlockable?.unlockableName ?? nodes.Node.name;
        Price = nodes.Node.itemCost;
    }
}

public class Route(SelectableLevel level)
{
    public SelectableLevel Level = level;
}
