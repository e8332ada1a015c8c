/*
 * Resource kinds with explicit values. None is 0, and the basic resources run from 100 to 109, so
 * a zeroed field reads as None.
 */
namespace TormeTec
{
    public enum ResourceType
    {
        None = 0,

        Wood = 100,
        Stone = 101,
        Fibre = 102,
        Sand = 103,
        Water = 104,
        Spirits = 105,

        //raw materials
        Coal = 106,
        IronOre = 107,
        GoldOre = 108,
        Sulfur = 109,

        /// <summary>
        /// Refined goods such as ingots, nails and gunpowder use the 200 block.
        /// </summary>
        IronIngot = 201,
        GoldIngot = 202,
        Nails = 203,
        Glass = 204,
        Charcoal = 205,
        Rope = 206,
        Gunpowder = 207,
    }
}
