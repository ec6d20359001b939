/*
 * Moves the base field, the unload points and the supplies to the rows of the current stage. On
 * the frame the stage reports InitFinish, it records the starting row of the base field and of
 * each unload point in initRowDict. If the stage is not entering a new stage, it moves everything
 * at once with no animation. Otherwise the move happens while the pass-stage sequence of
 * PassStageSystem sits in MoveCameraAndEntities. The recorded rows must exist before MoveEntities
 * runs, because each unload point keeps its starting distance from the base field.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using Fenleno;
using Fenleno.Utils;

namespace Torrevan.ECS
{
	[UpdateAfter(typeof(PassStageSystem))]
	[UpdateAfter(typeof(CheckPointStateSystem))]
	[UpdateAfter(typeof(OpenChestSystem))]
	public class PassStageMoveEntitiesSystem : TorrevanSystem {
		private EntityQuery baseFieldEntityQuery;
		private EntityQuery unloadPointEntityQuery;
		private EntityQuery supplyEntityQuery;
		private SpawnSupplySystem spawnSupplySystem;
		/// <summary>
		/// Holds the row each base field and unload point had at InitFinish. It is cleared and
		/// refilled on every InitFinish update, and MoveEntities reads from it.
		/// </summary>
		private readonly Dictionary<Entity, int> initRowDict = new Dictionary<Entity, int>();
		
		protected override void OnCreate() {
			base.OnCreate();
			baseFieldEntityQuery = EntityManager.CreateEntityQuery(typeof(BaseFieldData));
			unloadPointEntityQuery = EntityManager.CreateEntityQuery(typeof(UnloadPointData));
			supplyEntityQuery = EntityManager.CreateEntityQuery(typeof(SupplyData));
		}

		protected override void OnStartRunning() {
			base.OnStartRunning();
			// Looked up here rather than in OnCreate; MoveEntities asks it for the cell where
			// supplies reappear.
			spawnSupplySystem = World.GetExistingSystem<SpawnSupplySystem>();
		}

		protected override void OnUpdate() {
			StageData stageData = GetSingleton<StageData>();
			if (stageData.State == StageData.StageState.InitFinish) {
				var baseFieldEntity = baseFieldEntityQuery.GetSingletonEntity();
				var baseFieldCellPosData = GetComponent<CellPosData>(baseFieldEntity);
				// TempJob arrays must be disposed by hand, so each one is disposed right after its
				// loop.
				var unloadPointEntities = unloadPointEntityQuery.ToEntityArray(Allocator.TempJob);
				initRowDict.Clear();
				initRowDict.Add(baseFieldEntity, baseFieldCellPosData.row);
				for (var i = 0; i < unloadPointEntities.Length; i++) {
					initRowDict.Add(unloadPointEntities[i], GetComponent<CellPosData>(unloadPointEntities[i]).row);
				}
				unloadPointEntities.Dispose();
				// When a new stage is being entered, the animated path in the branch below moves
				// the entities instead.
				if (!stageData.isEnterNewStage) {
					MoveEntities(true);
				}
			}
			else if (stageData.State == StageData.StageState.NotPassed && stageData.passStageAnimState == StageData.PassStageAnimState.MoveCameraAndEntities) {
				MoveEntities(false);
			}
		}

		/// <summary>
		/// skipAnim is true only for the instant move at InitFinish. It decides whether the base
		/// field is flagged to play its born animation.
		/// </summary>
		void MoveEntities(bool skipAnim) {
			StageData stageData = GetSingleton<StageData>();
			var offsetY = stageData.currentStageRowBottom;
			// A bottom row of 0 means no passed marker has set the stage range yet, so nothing
			// moves.
			if (offsetY == 0) return;
			int rowOffsetWithCheckPoint = torrevanWorld.cfgData.constCfgData.passStageBaseFieldOffsetWithCheckPoint;

			var baseFieldEntity = baseFieldEntityQuery.GetSingletonEntity();
			var baseFieldCellPosData = GetComponent<CellPosData>(baseFieldEntity);
			var baseFieldData = GetComponent<BaseFieldData>(baseFieldEntity);
			int baseFieldInitRow = initRowDict[baseFieldEntity];
			if (!skipAnim) {
				baseFieldData.playBornAnimFlag = true;
			}
			SetComponent<BaseFieldData>(baseFieldEntity, baseFieldData);

			// Clears the cells the base field occupied before it claims cells at its new row.
			SetCellDatasEntity(Entity.Null, baseFieldCellPosData);
			// The base field lands a fixed number of rows above the bottom row of the passed
			// stage.
			baseFieldCellPosData.row = offsetY + rowOffsetWithCheckPoint;
			SetCellDatas(baseFieldEntity, baseFieldCellPosData.row, baseFieldCellPosData.col, baseFieldCellPosData.width, baseFieldCellPosData.height, true);
			UpdateDisplayer(baseFieldEntity);
			var baseFieldPathFindingEntity = torrevanWorld.entityController.GetPathFindingEntity(baseFieldEntity);
			// The pathfinding bounds are refreshed before the move, and refreshed again 0.1
			// seconds after it.
			baseFieldPathFindingEntity.UpdateBounds();
			baseFieldPathFindingEntity.SetPosition(baseFieldCellPosData.Center);
			baseFieldPathFindingEntity.DelayUpdateBounds(0.1f);

			var unloadPointEntities = unloadPointEntityQuery.ToEntityArray(Allocator.TempJob);
			for (var i = 0; i < unloadPointEntities.Length; i++) {
				var entity = unloadPointEntities[i];
				var cellPosData = GetComponent<CellPosData>(entity);
				// This keeps each unload point at its original distance from the base field.
				// Example: base starting row 2, unload point starting row 5, offsetY 20 and a
				// check-point offset of 3 give a base row of 23 and an unload row of 20+5-2+3 =
				// 26, so the point stays 3 rows above the base.
				cellPosData.row = offsetY + initRowDict[entity] - baseFieldInitRow + rowOffsetWithCheckPoint;
				SetCellDatas(entity, cellPosData.row, cellPosData.col, cellPosData.width, cellPosData.height, false);
				UpdateDisplayer(entity);
				var pathFindingEntity = torrevanWorld.entityController.GetPathFindingEntity(entity);
				pathFindingEntity.SetPosition(cellPosData.Center);
			}
			unloadPointEntities.Dispose();

			var supplyEntities = supplyEntityQuery.ToEntityArray(Allocator.TempJob);
			for (var i = 0; i < supplyEntities.Length; i++) {
				var entity = supplyEntities[i];
				var cellPosData = GetComponent<CellPosData>(entity);
				// Supplies are not shifted. Each one leaves its old cells and is placed again on
				// the cell SpawnSupplySystem picks for a new supply.
				SetCellDatasEntity(Entity.Null, cellPosData);
				CellData emptyCellData = spawnSupplySystem.GetSupplyBornCellData();
				SetCellData(entity, emptyCellData, true);
				UpdateDisplayer(entity);
			}
			supplyEntities.Dispose();
		}
	}
}
