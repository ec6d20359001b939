/*
 * Holds the global network log switch and pairs of heartbeat intervals and timeouts in seconds,
 * the unit SetDoHeartbeat accepts.
 */
using UnityEngine;

namespace Fenleno.Network
{
    public class NetConstant
    {
        public static bool isShowLog = true;
        
        public const int REPORT_HEART_INTERNAL_SECS = 30;
        public const int FRONT_HEART_INTERNAL_SECS = 10;
        public const int FRONT_HEART_TIMEOUT_SECS = 30;
        public const int GAME_HEART_INTERNAL_SECS = 5;
        public const int GAME_HEART_TIMEOUT_SECS = 15;
    }
}
