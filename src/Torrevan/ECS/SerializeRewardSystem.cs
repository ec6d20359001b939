/*
 * Saves reward entities (display id, item type, item id, count) under "reward". Loaded rewards are
 * held in a list until stage init finishes. At that point they are copied into the singleton's
 * SpawnRewardData buffer, and SpawnRewardSystem is updated directly so they spawn at once. The
 * list is created in OnDeserializeStart, which the base Deserialize always calls before any
 * DeserializeEntity.
 */
using Newtonsoft.Json.Linq;
using Torrevan.Data.Enum;
using Unity.Collections;
using Unity.Entities;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.ECS
{
    /// <inheritdoc cref="RewardData"/>
    public class SerializeRewardSystem : SerializeEntitySystemBase, IStageInitStateListener
    {
        private EntityQuery entityQuery;
        private System.Collections.Generic.List<SpawnRewardData> spawnRewardDataList;

        protected override void OnCreate()
        {
            base.OnCreate();
            // CellPosData is part of the query because the base Serialize reads it for every
            // matched entity.
            entityQuery = EntityManager.CreateEntityQuery(typeof(RewardData), typeof(CellPosData));
        }

        protected override void OnUpdate() { }

        protected override string Key => "reward";
        protected override EntityQuery EntityQuery => entityQuery;

        protected override void SerializeEntity(JObject entityJsonObject, Entity entity)
        {
            var rewardData = GetComponent<RewardData>(entity);
            entityJsonObject.Add("displayerId", rewardData.displayerId);
            entityJsonObject.Add("itemType", (int) rewardData.itemType);
            entityJsonObject.Add("itemId", rewardData.itemId);
            // Count is stored as a string and rebuilt with BigNumber.Parse in DeserializeEntity.
            entityJsonObject.Add("count", rewardData.count.ToString("G"));
        }

        /// <summary>
        /// Holds rewards read during load until the stage has finished initializing.
        /// </summary>
        protected override void OnDeserializeStart()
        {
            // A fresh list on each load, so rewards from a previous save are dropped even if stage
            // init never consumed them.
            spawnRewardDataList = new();
        }

        protected override void DeserializeEntity(JObject entityJsonObject, CellPosData cellPosData)
        {
            // The saved "displayerId" becomes rewardId, and the row and col come from the "pos"
            // value the base class already converted.
            spawnRewardDataList.Add(new SpawnRewardData
            {
                row = cellPosData.row,
                col = cellPosData.col,
                rewardId = entityJsonObject["displayerId"].Value<int>(),
                itemType = (ItemType)entityJsonObject["itemType"].Value<int>(),
                itemId = entityJsonObject["itemId"].Value<int>(),
                count = BigNumber.Parse(entityJsonObject["count"].Value<string>()),
            });
        }

        public void OnInitStageDidFinish()
        {
            // Requires exactly one entity with SingletonTag, which owns the SpawnRewardData
            // buffer.
            var spawnRewardDataBuffer = GetBuffer<SpawnRewardData>(GetSingletonEntity<SingletonTag>());
            foreach (var spawnRewardData in spawnRewardDataList)
            {
                spawnRewardDataBuffer.Add(spawnRewardData);
            }
            // Cleared so a later stage init does not spawn the same rewards again.
            spawnRewardDataList.Clear();
            // Runs SpawnRewardSystem now instead of waiting for its scheduled slot, so the
            // buffered rewards are consumed in this call.
            World.GetExistingSystem<SpawnRewardSystem>().Update();
        }
    }
}
