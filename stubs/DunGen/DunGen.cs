// Stand-in for the DunGen dungeon generator library; a few types for the preloader's forwarding.
namespace DunGen
{
    public class Tile { }
    public class Dungeon { }
    public class RuntimeDungeon { }
    public class TileConnectionRule { }
    // Not public, so the preloader leaves it alone.
    internal class DungeonProxy { }
}
