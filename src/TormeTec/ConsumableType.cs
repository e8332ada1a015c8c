/*
 * Consumable kinds with explicit values grouped by hundreds, so FoodTin, CookedFoodTin,
 * RedMushroom and CactusFruit share the 300 block.
 */
namespace TormeTec
{
    public enum ConsumableType
    {
        Bandage = 100,

        Antidote = 200,

        FoodTin = 300,

        CookedFoodTin = 301,
        RedMushroom = 302,

        CactusFruit = 303,

        Waterskin = 400,

        Stone = 500,
        GoldBulletInstructions = 600,

        Bait = 700,
    }
}
