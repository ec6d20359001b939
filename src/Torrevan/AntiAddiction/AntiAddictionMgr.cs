/*
 * Tracks how long the player has played on the current day and decides whether the daily play
 * limit blocks them. Init loads the saved switch, limit, authorization, played time and last
 * timestamp. It then runs RecordPlayedTime once, so a day change since the last session clears the
 * count. Callers then feed RecordPlayedTime with frame deltas and call Save to store the played
 * time and timestamp. The authorization, limit and switch setters write to storage at once.
 * IsAntiAddictionTakingEffect combines this state into the blocking decision.
 */
namespace Torrevan.AntiAddiction
{
    using UnityEngine;
    using Fenleno.Utils;
    using Torrevan.Common;

    /// <summary>
    /// 防沉迷管理
    /// </summary>
    public static class AntiAddictionMgr
    {
        /// <summary>
        /// Controls only the Debug.Log calls and has no effect on the tracking itself.
        /// </summary>
        private static bool isDebug = false;

        private const string KEY_AUTHORIZED = "KEY_AUTHORIZED";

        private const string KEY_LAST_PLAYED_TIMESTAMP = "KEY_LAST_PLAYED_TIMESTAMP";
        private const string KEY_PLAYED_TIME = "KEY_PLAYED_TIME";

        // Debug字段
        private const string KEY_ANTI_ADDICTION_DEBUG_SWITCH = "KEY_ANTI_ADDICTION_DEBUG_SWITCH";
        private const string KEY_ANTI_ADDICTION_DEBUG_LIMIT_TIME = "KEY_ANTI_ADDICTION_DEBUG_LIMIT_TIME";

        private static bool isAuthorized = false;
        /// <summary>
        /// 是否授权
        /// </summary>
        public static bool IsAuthorized
        {
            get { return isAuthorized; }
            set
            {
                isAuthorized = value;
                DataTool.SaveLocalBoolData(KEY_AUTHORIZED, isAuthorized);
            }
        }
        /// <summary>
        /// Played time and the timestamp of the last record reach storage only through Save, unlike
        /// the properties, which write through.
        /// </summary>
        private static long lastPlayedTimestamp = 0L;
        private static float todayPlayedTimeS = 0f;

        /// <summary>
        /// Starts at 3 * 60 * 60 = 10800 seconds, three hours; Init passes this value as the second
        /// argument when it loads the stored limit.
        /// </summary>
        private static float limitTimeS = 3 * 60 * 60;
        /// <summary>
        /// 时间限制(秒)
        /// </summary>
        public static float LimitTimeS
        {
            get { return limitTimeS; }
            set
            {
                limitTimeS = value;
                DataTool.SaveLocalFloatData(KEY_ANTI_ADDICTION_DEBUG_LIMIT_TIME, limitTimeS);
            }
        }

        private static SwitchState switchState = SwitchState.Off;
        /// <summary>
        /// 系统开关
        /// </summary>
        public static SwitchState SwitchState
        {
            get { return switchState; }
            set
            {
                switchState = value;
                DataTool.SaveLocalIntData(KEY_ANTI_ADDICTION_DEBUG_SWITCH, (int)switchState);
            }
        }

        public static void Init(long timestamp)
        {
            // Assigns the backing fields rather than the properties, so loading does not write the
            // values straight back to storage.
            switchState = (SwitchState)DataTool.LoadLocalIntData(KEY_ANTI_ADDICTION_DEBUG_SWITCH);
            limitTimeS = DataTool.LoadLocalFloatData(KEY_ANTI_ADDICTION_DEBUG_LIMIT_TIME, limitTimeS);
            isAuthorized = DataTool.LoadLocalBoolData(KEY_AUTHORIZED);
            todayPlayedTimeS = DataTool.LoadLocalFloatData(KEY_PLAYED_TIME);
            lastPlayedTimestamp = DataTool.LoadLocalLongData(KEY_LAST_PLAYED_TIMESTAMP);

            if (isDebug)
                Debug.Log($"AntiAddictionMgr Init isAuthorized:{isAuthorized} lastPlayedTimestamp:{lastPlayedTimestamp}({TimeTool.GetDateTimeByTimeStamp(lastPlayedTimestamp)}" +
                    $" todayPlayedTimeS:{todayPlayedTimeS}");

            // 初始化的时候，需要对游戏时间进行一次跨天判定
            RecordPlayedTime(0f, timestamp);

            if (isDebug)
                Debug.Log($"AntiAddictionMgr after RecordPlayedTime, lastPlayedTimestamp:{lastPlayedTimestamp}({TimeTool.GetDateTimeByTimeStamp(lastPlayedTimestamp)}" +
                    $" todayPlayedTimeS:{todayPlayedTimeS}");
        }

        public static void Save()
        {
            DataTool.SaveLocalLongData(KEY_LAST_PLAYED_TIMESTAMP, lastPlayedTimestamp);
            DataTool.SaveLocalFloatData(KEY_PLAYED_TIME, todayPlayedTimeS);
            if (isDebug)
                Debug.Log($"AntiAddictionMgr Save lastPlayedTimestamp:{lastPlayedTimestamp}({TimeTool.GetDateTimeByTimeStamp(lastPlayedTimestamp)}) todayPlayedTimeS:{todayPlayedTimeS}");
        }

        /// <summary>
        /// Adds deltaTime to today's total, then resets the total if the stored and new timestamps
        /// span a day, and keeps timestamp as the new reference. Example: a total of 100 s, a delta
        /// of 0.5 s and a next-day timestamp give 0, with the 0.5 s dropped as well.
        /// </summary>
        public static void RecordPlayedTime(float deltaTime, long timestamp)
        {
            todayPlayedTimeS += deltaTime;
            if (IsAnotherDay(timestamp))
            {
                todayPlayedTimeS = 0f;
                if (isDebug)
                    Debug.Log("AntiAddictionMgr 跨天重置游戏时间");
            }

            lastPlayedTimestamp = timestamp;
        }

        private static bool IsAnotherDay(long timestamp)
        {
            return TimeTool.IsDaySpan(lastPlayedTimestamp, timestamp);
        }

        public static bool IsAntiAddictionEnabled
        {
            get
            {
                // Auto defers to CommonEnv, and On forces the check. Off, and any other value,
                // turns it off.
                var isAntiAddictionEnabled = SwitchState switch
                {
                    SwitchState.Auto => CommonEnv.IsAntiAddictionEnabled,
                    SwitchState.On => true,
                    _ => false
                };
                return isAntiAddictionEnabled;
            }
        }

        public static bool IsAntiAddictionTakingEffect
        {
            get
            {
                // Uses >=, so with the 10800 s default an unauthorized player at exactly 10800 s
                // is already blocked; authorization turns the block off in every switch state.
                var isTakeEffect = IsAntiAddictionEnabled && !isAuthorized && todayPlayedTimeS >= LimitTimeS;
                return isTakeEffect;
            }
        }
    }
}
