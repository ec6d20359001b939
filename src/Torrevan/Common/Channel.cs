/*
 * Distribution channel identifiers, numbered from zero in declaration order.
 */
namespace Torrevan.Common
{
    public enum Channel
    {
        Fenleno = 0,
        Welmerel,
        OceanEngine,
    }
}
