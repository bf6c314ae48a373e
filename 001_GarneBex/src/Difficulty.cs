/*
 * Four difficulty levels, in order Easy, Normal, Hard, then Custom.
 */
namespace GarneBex
{
    internal enum Difficulty
    {
        Easy,
        Normal,
        Hard,
        Custom
    }
}
