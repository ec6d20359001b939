/*
 * Card rarity constants run from 0 to 3, and -1 marks an entry that has no rarity.
 */
namespace Torrevan.Data.Enum
{
    public static class RarityID
    {
        public const int NO_RARITY = -1;

        public const int CARD_RARITY_0 = 0;
        public const int CARD_RARITY_1 = 1;
        public const int CARD_RARITY_2 = 2;
        public const int CARD_RARITY_3 = 3;
    }
}
