/*
 * Material kinds with explicit values 0 to 8; None sits apart at 999.
 */
namespace TormeTec
{
    public enum MadeOfType
    {
        Wood = 0,
        Sand = 1,
        Stone = 2,
        Iron = 3,
        Cactus = 4,
        Gold = 5,
        Water = 6,
        Building = 7,
        Food = 8,

        None = 999,
    }
}
