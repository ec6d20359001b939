/*
 * Saves each check point's state as an int under "checkPoint". On load, the state is cast back and
 * stored by cell position in playerData.storageCheckPointDatas instead of being applied to
 * entities.
 */
using Newtonsoft.Json.Linq;
using Unity.Entities;
using Unity.Mathematics;

namespace Torrevan.ECS {
	public class SerializeCheckPointSystem:SerializeEntitySystemBase {
		private EntityQuery entityQuery;
		protected override void OnCreate() {
			base.OnCreate();
			entityQuery = EntityManager.CreateEntityQuery(typeof(CheckPointData));
		}

		protected override void OnUpdate() {
		}

		protected override string Key => "checkPoint";
		
		protected override EntityQuery EntityQuery => entityQuery;

		protected override void SerializeEntity(JObject entityJsonObject, Entity entity) {
			var data = GetComponent<CheckPointData>(entity);
			entityJsonObject.Add("state", (int)data.state);
		}
		
		protected override void OnDeserializeStart() {
			// Cleared so a second load into the same world does not Add a position twice.
			torrevanWorld.playerData.storageCheckPointDatas.Clear();
		}

		protected override void DeserializeEntity(JObject entityJsonObject, CellPosData cellPosData) {
			torrevanWorld.playerData.storageCheckPointDatas.Add(cellPosData.Position, (CheckPointData.State)entityJsonObject["state"]!.Value<int>());
		}
		
	}
}
