/*
 * Reports played time to AntiAddictionMgr. While the world is playing, each update adds the
 * frame's delta time with the current timestamp. On destroy or quit, it records zero extra time at
 * the current timestamp and then saves.
 */
using Torrevan.AntiAddiction;
using Unity.Entities;
using UnityEngine;

namespace Torrevan.ECS
{
    public partial class AntiAddictionSystem : TorrevanSystem, IApplicationLifecycleListener
    {
        private TimestampSystem timestampSystem;

        protected override void OnCreate()
        {
            base.OnCreate();
            timestampSystem = World.GetExistingSystem<TimestampSystem>();
        }

        protected override void OnUpdate()
        {
            // A null world counts as not playing, so nothing is recorded.
            if (torrevanWorld?.IsPlaying ?? false)
            {
                AntiAddictionMgr.RecordPlayedTime(UnityEngine.Time.deltaTime, timestampSystem.GetTimestamp());
            }
        }
        
        /// <summary>
        /// Pausing records nothing; only quit and destroy save.
        /// </summary>
        public void OnApplicationPause(bool pauseStatus)
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Save();
        }
 
        public void OnApplicationQuit() => Save();

        private void Save()
        {
            AntiAddictionMgr.RecordPlayedTime(0, timestampSystem.GetTimestamp());
            AntiAddictionMgr.Save();
        }
    }
}
