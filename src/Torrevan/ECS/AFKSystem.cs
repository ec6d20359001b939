using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Fenleno.Data;

namespace Torrevan.ECS
{
    public partial class AFKSystem : TorrevanSystem, IApplicationLifecycleListener
    {
        private bool isDebug = false;

        private TimestampSystem timestampSystem;
        private PersistentStorageSystem persistentStorageSystem;
        private BuildingProduceSystem buildingProduceSystem;

        private static string SkipTimeTimestampStorageKey => "AFK_SKIP_TIME_TIMESTAMP";
        private static string RewardTimestampStorageKey => "AFK_REWARD_TIMESTAMP";

        protected override void OnCreate()
        {
            base.OnCreate();
            timestampSystem = World.GetExistingSystem<TimestampSystem>();
            persistentStorageSystem = World.GetExistingSystem<PersistentStorageSystem>();
            buildingProduceSystem = World.GetExistingSystem<BuildingProduceSystem>();
        }

        protected override void OnDestroy()
        {
            // Destroying the system counts as a pause, so the timestamps are saved even if no
            // pause event arrives before shutdown.
            OnPause();
            base.OnDestroy();
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
                OnPause();
            else
                OnResume();
        }

        public void OnApplicationQuit() => OnPause();

        public void OnPause()
        {
            if (isDebug)
                Debug.Log("AFKSystem OnPause");

            var config = GetSingletonEntity<AFKData>();
            var afkData = GetComponent<AFKData>(config);
            afkData.isAFK = true;
            afkData.pauseGameTimestampS = timestampSystem.GetTimestampS();
            afkData.isNotNewLaunched = true;
            SetComponent(config, afkData);

            var timestamp = timestampSystem.GetTimestampS();

            var key = RewardTimestampStorageKey;
            // The reward timestamp is written only if none is stored, so repeated pauses while
            // a reward waits to be claimed keep measuring from the first pause. The skip-time
            // timestamp below is overwritten on every pause.
            if (GetSavedAFKTimestamp(key) <= 0)
            {
                persistentStorageSystem.SetString(key, timestamp.ToString());
            }

            key = SkipTimeTimestampStorageKey;
            persistentStorageSystem.SetString(key, timestamp.ToString());
        }

        /// <summary>
        /// Returns 0 for a missing, empty or unparsable value; callers treat 0 or less as "no
        /// stored pause".
        /// </summary>
        private long GetSavedAFKTimestamp(string key)
        {
            var str = persistentStorageSystem.GetString(key);
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }

            if (long.TryParse(str, out var value))
            {
                return value;
            }

            return 0;
        }

        private void ClearSavedAFKTimestamp(string key)
        {
            persistentStorageSystem.SetString(key, "");
        }

        #region 非编辑

        protected override void OnUpdate()
        {
            Entities.ForEach((ref AFKData afkData, ref BagData bagData) =>
            {
                // Pays out only once the reward state becomes GetNormal or GetDouble. GetDouble
                // multiplies the gold by the configured ad factor, and claiming resets the
                // duration and clears the stored reward timestamp so the next pause starts a new
                // window.
                if (afkData.rewardState == AFKData.RewardState.GetDouble ||
                    afkData.rewardState == AFKData.RewardState.GetNormal)
                {
                    float factor = afkData.rewardState == AFKData.RewardState.GetDouble ? torrevanWorld.cfgData.constCfgData.afkRewardGoldAdvertiseFactor : 1;
                    var goldCount = afkData.rewardGoldCount * factor;
                    bagData.gold += goldCount;
                    bagData.isCurrencyDirty = true;
                    afkData.rewardState = AFKData.RewardState.NoReward;
                    afkData.duration = 0;
                    ClearSavedAFKTimestamp(RewardTimestampStorageKey);
                }
            }).WithoutBurst().Run();
        }

        public void OnResume()
        {
            if (isDebug)
                Debug.Log("AFKSystem OnResume");

            var config = GetSingletonEntity<AFKData>();
            var afkData = GetComponent<AFKData>(config);
            afkData.isAFK = false;
            SetComponent(config, afkData);

            var curTimestamp = timestampSystem.GetTimestampS();
            // curTimestamp may be capped below; the resume time itself stays here.
            var resumeTimestamp = curTimestamp;

            var key = RewardTimestampStorageKey;
            var storedPauseTimestamp = GetSavedAFKTimestamp(key);
            long duration;
            if (storedPauseTimestamp > 0)
            {
                // The reward counts from the first pause until it is claimed. Its duration is set,
                // capped at afkRewardEffectiveTimeS, only when a new reward window opens, for
                // example 10000 s away with a 7200 s cap gives 7200; a reward already waiting
                // keeps the duration it was offered for.
                duration = curTimestamp - storedPauseTimestamp;
                if (duration > 0)
                {
                    if (duration >= torrevanWorld.cfgData.constCfgData.afkRewardThresholdSeconds && afkData.rewardState is AFKData.RewardState.NoReward or AFKData.RewardState.DenyGetReward)
                    {
                        afkData.duration = math.min(duration,
                            torrevanWorld.cfgData.constCfgData.afkRewardEffectiveTimeS);
                        // rewardGoldCount is scaled by durationFactor just once, when the state
                        // moves to WaitForGet. Later resumes before claiming do not scale it
                        // again.
                        // The reward is afkRewardGoldFactor of the auto buildings' gold per second.
                        afkData.rewardGoldCount = buildingProduceSystem.GetAutoGoldSpeed() * torrevanWorld.cfgData.constCfgData.afkRewardGoldFactor;
                        afkData.rewardGoldCount *= new BigNumber(afkData
                            .durationFactor); //先基于 durationFactor 放大一次，进入领取界面展示。在用完即领里面计算奖励
                        afkData.rewardState = AFKData.RewardState.WaitForGet;
                        afkData.isDirty = true;
                    }

                    // curTimestamp is capped to the end of the effective window, so skipDuration
                    // below also never goes past pause + afkRewardEffectiveTimeS.
                    curTimestamp = math.min(curTimestamp,
                        storedPauseTimestamp + torrevanWorld.cfgData.constCfgData.afkRewardEffectiveTimeS);
                }

                // With no reward waiting, the next pause opens a new window, so the time played
                // from now on is not counted as time away.
                if (afkData.rewardState != AFKData.RewardState.WaitForGet)
                    ClearSavedAFKTimestamp(key);
            }
            else
            {
                //runtime data; a newly launched game has paused nowhere yet
                duration = afkData.isNotNewLaunched ? curTimestamp - afkData.pauseGameTimestampS : 0;
            }

            key = SkipTimeTimestampStorageKey;
            storedPauseTimestamp = GetSavedAFKTimestamp(key);
            long skipDuration = 0;
            if (storedPauseTimestamp > 0)
            {
                // None when the last pause came after the end of the first pause's window.
                skipDuration = math.max(0, curTimestamp - storedPauseTimestamp);
                // Production and timers make up only the time since the last pause; the time
                // before it was made up, or played, already.
                duration = math.min(duration, resumeTimestamp - storedPauseTimestamp);
            }

            //model data
            ClearSavedAFKTimestamp(key);


            torrevanWorld.skipSimTimer.elapsed += skipDuration;
            // Production is simulated for duration times the configured multiplier.
            buildingProduceSystem.SimulateWaitProduceTime(new BigNumber(duration * torrevanWorld.cfgData.constCfgData.afkRewardSimTimeMultiplier));

            SetComponent(config, afkData);


            // Every enabled timer on field or attack entities moves forward by the raw duration,
            // with no positivity check here.
            Entities.WithAny<BaseFieldData, AttackData>().ForEach((ref TimerData timerData) =>
            {
                if (timerData.enabled)
                {
                    timerData.elapsed += duration;
                }
            }).WithoutBurst().Run();

            //不限离线时长的数据
            if (duration > 0)
            {
                // Only the first MultiTimerData entry advances, and it uses the uncapped duration.
                Entities.WithAny<BaseFieldData>().ForEach((ref DynamicBuffer<MultiTimerData> buffer) =>
                {
                    if (buffer.Length > 0)
                    {
                        var timer = buffer[0];
                        timer.elapsed += duration;
                        buffer[0] = timer;
                    }
                }).WithoutBurst().Run();
            }
        }

        #endregion
    }
}
