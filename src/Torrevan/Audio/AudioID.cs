/*
 * Integer audio identifiers kept as compile-time constants; the numbers are not contiguous and
 * skip 2 as well as 8 through 14.
 */
namespace Torrevan.Audio
{
    public static class AudioID
    {
        public const int MUSIC_BG_THEME_MAIN = 1;
        public const int SOUND_GET_TECH_POINT = 3;
        public const int SOUND_GET_GOLD = 4;
        public const int SOUND_OPEN_SUPPLY = 5;
        public const int SOUND_MINE_BLAST = 6;
        public const int SOUND_WORKER_MINING = 7;
        public const int SOUND_GET_DIAMOND = 15;
        public const int SOUND_GET_FEW_GOLD = 16;
        public const int SOUND_EXIT_READY = 17;
        public const int SOUND_EXIT_START_LAUNCH = 18;
        /// <summary>
        /// Unlike the other entries, these two names carry neither a MUSIC_ nor a SOUND_ prefix.
        /// </summary>
        public const int GET_CHEST_REWARD = 19;
        public const int OPEN_CHEST = 20;
    }
}
