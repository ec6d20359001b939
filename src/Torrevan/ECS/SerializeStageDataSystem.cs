/*
 * Saves and restores the singleton's StageData under the "stage" key. If the save has no "stage"
 * object, the stage is reset to id 0 and marked as newly entered. Otherwise each field is read,
 * defaulting to 0 or false when missing. In both cases the component is written back and the
 * resulting stage id is reported.
 */
using Newtonsoft.Json.Linq;
using Torrevan.Data.Enum;
using Torrevan.DataReport;
using Unity.Collections;
using Unity.Entities;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.ECS
{
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public class SerializeStageDataSystem : TorrevanSystem, ISerializeSystem
    {
        protected override void OnUpdate() { }

        public void Serialize(JObject rootJsonObject)
        {
            // Requires exactly one SingletonTag entity carrying StageData.
            var entity = GetSingletonEntity<SingletonTag>();
            var stageData = GetComponent<StageData>(entity);
            var json = new JObject
            {
                { "id", stageData.id },
                { "mineNormalDeadCount", stageData.mineNormalDeadCount },
                { "mineNormalChestCount", stageData.mineNormalChestCount },
                { "mineSpawnChestCount", stageData.mineSpawnChestCount },
                { "isAllStagePassed", stageData.isAllStagePassed },
            };
            rootJsonObject.Add("stage", json);
        }

        public void Deserialize(JObject rootJsonObject)
        {
            var entity = GetSingletonEntity<SingletonTag>();
            // Changes below only reach the entity through SetComponent after the branch.
            var stageData = GetComponent<StageData>(entity);
            var json = rootJsonObject["stage"];
            // A missing "stage" object is treated as a fresh save rather than an error.
            if (json == null)
            {
                stageData.isEnterNewStage = true;
                stageData.id = 0;
                stageData.isAllStagePassed = false;
                // Called after id is set to 0, so it sees the first stage; the mine counters are
                // not reset by this method itself.
                stageData.OnEnterNewStage();
            }
            else
            {
                stageData.isEnterNewStage = false;
                // The null-conditional and default on each field let saves missing any single key
                // still load, e.g. a save without "mineSpawnChestCount" gets 0.
                stageData.id = json["id"]?.Value<int>() ?? 0;
                stageData.isAllStagePassed = json["isAllStagePassed"]?.Value<bool>() ?? false;
                stageData.mineNormalDeadCount = json["mineNormalDeadCount"]?.Value<int>() ?? 0;
                stageData.mineNormalChestCount = json["mineNormalChestCount"]?.Value<int>() ?? 0;
                stageData.mineSpawnChestCount = json["mineSpawnChestCount"]?.Value<int>() ?? 0;
            }
            SetComponent(entity, stageData);
            // Reported on every load, including fresh saves, where the reported id is 0.
            ReportMgr.PassStage(stageData.id);
        }
    }
}
