/*
 * Late-update pass that clears the per-frame dirty flags on the singleton entity. It handles the
 * currency flag on BagData, the worker-count-limit flag on StageData and the isDirty flag of each
 * BuffEffectData element. Between these, PassStageSystem runs its late pass-stage animation
 * handling. A flag raised during the frame stays visible until this system runs.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;

    [DisableAutoCreation]
    public class ClearDirtyStateSystem : TorrevanSystem, ILateUpdateSystem
    {
        PassStageSystem  passStageSystem;

        protected override void OnCreate()
        {
            base.OnCreate();
            
            passStageSystem = World.GetExistingSystem<PassStageSystem>();
        }

        protected override void OnUpdate()
        {
            var entity = GetSingletonEntity<SingletonTag>();

            var bagData = GetComponent<BagData>(entity);
            // GetComponent returns a copy, so the cleared flag must be written back; the write is
            // skipped when the flag is already false.
            if (bagData.isCurrencyDirty)
            {
                bagData.isCurrencyDirty = false;
                SetComponent(entity, bagData);
            }

            var stageData = GetComponent<StageData>(entity);
            if (stageData.isWorkerCountLimitDirty)
            {
                stageData.isWorkerCountLimitDirty = false;
                SetComponent(entity, stageData);
            }

            passStageSystem.LateUpdateHandlePassStageAnimState();

            var buffEffectDatas = GetBuffer<BuffEffectData>(entity);
            for (int i = 0; i < buffEffectDatas.Length; i++)
            {
                var buffEffectData = buffEffectDatas[i];
                if (buffEffectData.isDirty)
                {
                    buffEffectData.isDirty = false;
                    // Buffer elements are read by value, so the cleared element is stored back at
                    // its index.
                    buffEffectDatas[i] = buffEffectData;
                }
            }
        }
    }
}
