// Stand-in for the BloodFX mod (gore effects: a dead player's head left behind as an item); only what GarneBex uses.
namespace Y4NGZCompany.Experience.BloodFX;

public class HeadTag
{
    // The owner's playerClientId.
    public int Slot;
}

// A gibbed player's head, grabbable like scrap.
public class BloodFXHeadBody : GrabbableObject
{
    public HeadTag Tag { get; set; } = new();
}
