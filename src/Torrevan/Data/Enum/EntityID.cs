/*
 * Groups of integer ids in which each group restarts at zero, so the same number appears in
 * several groups and an id has meaning only together with its group.
 */
namespace Torrevan.Data.Enum
{
    public static class EntityID
    {
        /// <summary>
        /// Supply ids run from 0 to 2.
        /// </summary>
        public const int SUPPLY_WORKER = 0;
        public const int SUPPLY_LIZARD = 1;
        public const int SUPPLY_RANDOM = 2;  
        
        /// <summary>
        /// Cell ids reuse 0 to 3, so they overlap the supply and effect numbers.
        /// </summary>
        public const int CELL_GRID = 0;
        public const int CELL_DRAG = 1;
        public const int CELL_FLAG = 2;
        public const int CELL_MERGEABLE = 3;
        
        public const int EFFECT_MERGEABLE = 0;
        public const int EFFECT_MINE_BLAST = 1;
        public const int EFFECT_MINE_BROKEN = 2;
        public const int EFFECT_MINETECH_BROKEN = 3;        
        
        /// <summary>
        /// UI element ids run from 0 to 8 without gaps.
        /// </summary>
        public const int UI_ELEMENT_LEVEL = 0;
        public const int UI_ELEMENT_REMAIN_TIME = 1;
        public const int UI_ELEMENT_GOLD_ANIM_ITEM = 2;
        public const int UI_ELEMENT_BUILDING = 3;
        public const int UI_ELEMENT_BUILDING_BASE_FIELD = 4;
        public const int UI_ELEMENT_BUILDING_UNLOCK_BUTTON = 5;
        public const int UI_ELEMENT_BUILDING_ADVANCE_GOLDMULTIPLE = 6;
        public const int UI_ELEMENT_MINEFIELD_REMAIN_TIME = 7;
        public const int UI_ELEMENT_BUILDING_EXIT_BUTTON = 8;
        
        /// <summary>
        /// Reward ids 0 to 2 use the same numbers as ItemID's currency ids for gold, tech and
        /// diamond; chest sizes continue from 3 to 5.
        /// </summary>
        public const int REWARD_GOLD = 0;
        public const int REWARD_TECH = 1;
        public const int REWARD_DIAMOND = 2;
        public const int REWARD_CHEST_SMALL = 3;
        public const int REWARD_CHEST_MIDDLE = 4;
        public const int REWARD_CHEST_BIG = 5;
    }
}
