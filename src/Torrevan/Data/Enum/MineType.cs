/*
 * Mine variants: Norma is zero, followed by tech, diamond and chest sizes.
 */
namespace Torrevan.Data.Enum
{
    public enum MineType
    {
        Norma=0,
        SmallTech,
        BigTech,
        SmallDiamond,
        BigDiamond,
        SmallChest,
        MiddleChest,
        BigChest
    }
}
