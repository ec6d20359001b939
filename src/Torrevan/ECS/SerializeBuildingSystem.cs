/*
 * Writes each building's timer progress, level and produce state into the "building" section of
 * the save data. It runs in the initialization group. Loading does not touch entities. Each record
 * is packed into a float3 keyed by the cell position, inside playerData.storageBuildingDatas,
 * which is emptied before loading starts.
 */
using Unity.Entities;
using Unity.Mathematics;

using Torrevan.ECS;
using Fenleno.Data;
using Fenleno.Utils;
using Newtonsoft.Json.Linq;

namespace Torrevan.ECS {
	[UpdateInGroup(typeof(InitializationSystemGroup))]
	public class SerializeBuildingSystem : SerializeEntitySystemBase {
		private EntityQuery entityQuery;
		
		protected override void OnCreate() {
			base.OnCreate();
			entityQuery = EntityManager.CreateEntityQuery(typeof(BuildingData), typeof(TimerData), typeof(LevelData));
		}
		protected override void OnUpdate(){
		}
		protected override string Key => "building";

		protected override EntityQuery EntityQuery => entityQuery;
		protected override void SerializeEntity(JObject entityJsonObject, Entity entity) {
			var timerData = GetComponent<TimerData>(entity);
			entityJsonObject.Add("timerProgress", timerData.Progress);
			var levelData = GetComponent<LevelData>(entity);
			entityJsonObject.Add("level", levelData.level);
			var building = GetComponent<BuildingData>(entity);
			entityJsonObject.Add("auto", (int)building.produceState);
		}

		protected override void OnDeserializeStart() {
			torrevanWorld.playerData.storageBuildingDatas.Clear();
		}

		protected override void DeserializeEntity(JObject entityJsonObject, CellPosData cellPosData) {
			var dict = torrevanWorld.playerData.storageBuildingDatas;
			float3 value = new float3();
			// In the float3, x is the timer progress and y is the level stored as a float. z is
			// the produce state, which defaults to 0 when "auto" is missing.
			value.x = entityJsonObject["timerProgress"]!.Value<float>();
			value.y = entityJsonObject["level"]!.Value<int>();
			value.z = entityJsonObject["auto"]?.Value<int>() ?? 0;
			dict.Add(cellPosData.Position, value);
		}
		
	}
}
