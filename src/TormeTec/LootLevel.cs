/*
 * Seven loot tiers, Level1 through Level7, with implicit values 0 to 6.
 */
namespace TormeTec
{
    public enum LootLevel
    {
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        Level6,
        Level7,
    }
}
