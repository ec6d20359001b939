/*
 * Advances the stage lifecycle kept in the StageData singleton, one transition per update, late in
 * the simulation group. Passed clears the world, empties gold, starts loading the next stage's
 * config and moves to InitRes. InitRes waits for the load callback, then rebuilds the grid and
 * stage and saves. InitStage and InitFinish each step once more, ending at NotPassed.
 * isNextStageResLoadFinish is the only link between the load callback and this loop.
 */
using Unity.Entities;
using UnityEngine;
using Torrevan.Data.Config;

namespace Torrevan.ECS
{
    [UpdateInGroup(typeof(LateSimulationSystemGroup))]
    public class StageStateSystem : TorrevanSystem
    {
        private bool isDebug = true;
        private bool isNextStageResLoadFinish;

        
        protected override void OnUpdate()
        {
            StageData stageData = GetSingleton<StageData>();
           
            if (stageData.State == StageData.StageState.Passed)
            {
                // On the last stage, isAllStagePassed is set, but a next stage id is still looked
                // up and loaded the same way.
                if (torrevanWorld.cfgData.IsLastStage(torrevanWorld.themeType,stageData.id))
                {
                    stageData.isAllStagePassed = true;
                }
                int nextStageId = torrevanWorld.cfgData.GetNextStageId(torrevanWorld.themeType, stageData.id);
                StageInfoCfgData stageInfoCfgData = torrevanWorld.cfgData.GetStageInfoCfgData(torrevanWorld.themeType, nextStageId);
                if (isDebug) Debug.Log("EnterNewStageSystem 开始加载关卡资源：" + stageInfoCfgData.comment);
                torrevanWorld.entityController.RecycleAllEntitiesImmediately();

                BagData bagData = GetSingleton<BagData>();
                // Gold is zeroed for the new stage, and the dirty flag marks the currency as
                // changed.
                bagData.gold = 0;
                bagData.isCurrencyDirty = true;
                SetSingleton<BagData>(bagData);

                // Reset before the load starts so that completion from an earlier stage cannot let
                // InitRes proceed. Because it is cleared first, it also stays correct if the
                // callback runs during the call.
                isNextStageResLoadFinish = false;
                torrevanWorld.cfgData.LoadStageCfgData(torrevanWorld.themeType, nextStageId, () =>
                {
                    isNextStageResLoadFinish = true;
                });
                stageData.id = nextStageId;
                stageData.State = StageData.StageState.InitRes;
                stageData.isEnterNewStage = true;
                SetSingleton<StageData>(stageData);
                // PassStage receives the id already advanced to the next stage.
                Torrevan.DataReport.ReportMgr.PassStage(stageData.id);
            }
            else if (stageData.State == StageData.StageState.InitRes)
            {
                if (isNextStageResLoadFinish)
                {
                    if (isDebug) Debug.Log("EnterNewStageSystem 关卡资源加载完成");
                    // The state is written back before the Init calls, so they read InitStage and
                    // the new stage id.
                    stageData.State = StageData.StageState.InitStage;
                    SetSingleton<StageData>(stageData);
                    World.GetExistingSystem<InitGridSystem>().Init();
                    World.GetExistingSystem<InitStageSystem>().Init();
                    World.GetExistingSystem<PersistentStorageSystem>().SavePlayerData();
                }
            }
            else if (stageData.State == StageData.StageState.InitStage)
            {
                // InitStage and InitFinish each last one update, so NotPassed comes at least two
                // updates after the load finishes.
                if (isDebug) Debug.Log("EnterNewStageSystem 关卡初始化完成");
                stageData.State = StageData.StageState.InitFinish;
                SetSingleton<StageData>(stageData);
            }
            else if (stageData.State == StageData.StageState.InitFinish)
            {
                if (isDebug) Debug.Log("EnterNewStageSystem 新关卡准备完毕");
                stageData.State = StageData.StageState.NotPassed;
                SetSingleton<StageData>(stageData);
            }
        }
    }
}
