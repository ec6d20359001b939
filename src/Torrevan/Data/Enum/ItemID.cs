/*
 * Currency item ids: gold is 0, tech 1 and diamond 2.
 */
namespace Torrevan.Data.Enum
{
    public static class ItemID
    {
        public const int CURRENCY_GOLD = 0;
        public const int CURRENCY_TECH = 1;
        public const int CURRENCY_DIAMOND = 2;
    }
}
