/*
 * Tool kinds with explicit values in hundred blocks. None is 0, and the three decoration kinds
 * share the 600 block.
 */
namespace TormeTec
{
    public enum ToolType
    {
        None = 0,

        RepairHammer = 100,
        Axe = 101,
        Pickaxe = 102,
        Shovel = 103,

        Knife = 201,

        Lantern = 301,
        EyeglassExtended = 302,

        Canteen = 400,
        Bucket = 401,

        Revolver = 500,

        Decoration = 600,
        WallDecoration = 601,
        SurfaceDecoration = 602,
    }
}
