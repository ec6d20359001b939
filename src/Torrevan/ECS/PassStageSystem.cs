/*
 * Drives the pass-stage animation sequence stored in the StageData singleton and keeps the stage's
 * row range up to date. Outside callers start a sequence with StartShowPassStageAnim. After that,
 * each finished step calls OnCurrentPassStageAnimFinish, which moves passStageAnimState one step
 * along either the sub-stage path or the full path. LateUpdateHandlePassStageAnimState advances
 * the steps that need no outside signal. OnUpdate marks PassStageData markers as Ready once the
 * mine wells they depend on are open. It then derives currentStageRowBottom and currentStageRowTop
 * from the markers, and PassStageMoveEntitiesSystem reads those rows.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;

namespace Torrevan.ECS
{
	public partial class PassStageSystem : SystemBase
	{
		private EntityQuery mineWellsEntityQuery;
		
		protected override void OnCreate() {
			base.OnCreate();
			mineWellsEntityQuery = EntityManager.CreateEntityQuery(ComponentType.ReadOnly<MineWellsData>(), ComponentType.ReadOnly<CellPosData>());
		}

		/// <summary>
		/// The state is reset to Idle and then advanced once, so the sequence begins at ShowReward
		/// for a sub-stage and at ShowPassStageAnim otherwise.
		/// </summary>
		public void StartShowPassStageAnim(bool isPassSubStage = false) {
			var stageData = GetSingleton<StageData>();
			stageData.isPassSubStage = isPassSubStage;
			stageData.passStageAnimState = StageData.PassStageAnimState.Idle;
			SetSingleton(stageData);
			OnCurrentPassStageAnimFinish();
		}
		
		public void OnCurrentPassStageAnimFinish() {
			var stageData = GetSingleton<StageData>();
			var state = stageData.passStageAnimState;
			// Sub-stage path: Idle, then ShowReward, then MoveCameraAndEntities, then Finish, then
			// back to Idle. It does not change State, report, or set isEnterNewStage.
			if (stageData.isPassSubStage) {
				switch (state) {
					case StageData.PassStageAnimState.Idle: stageData.passStageAnimState = StageData.PassStageAnimState.ShowReward; break;
					case StageData.PassStageAnimState.ShowReward: stageData.passStageAnimState = StageData.PassStageAnimState.MoveCameraAndEntities; break;
					case StageData.PassStageAnimState.MoveCameraAndEntities: stageData.passStageAnimState = StageData.PassStageAnimState.Finish; break;
					case StageData.PassStageAnimState.Finish: stageData.passStageAnimState = StageData.PassStageAnimState.Idle; break;
					default:
						throw new ArgumentOutOfRangeException();
				}
				Debug.Log($"OnCurrentPassStageAnimFinish {state} -> {stageData.passStageAnimState}");
				SetSingleton(stageData);
				return;
			}
			// Full path: Idle, ShowPassStageAnim, ShowReward, ShowNewStageUI, ShowUnlockCards,
			// ShowEnterNewStageCameraAnim, Finish, then Idle. Leaving ShowPassStageAnim is the
			// point where the stage becomes Passed.
			switch (state) {
				case StageData.PassStageAnimState.Idle:
					stageData.passStageAnimState = StageData.PassStageAnimState.ShowPassStageAnim;
					break;
				case StageData.PassStageAnimState.ShowPassStageAnim:
					stageData.State = StageData.StageState.Passed;
					stageData.passStageAnimState = StageData.PassStageAnimState.ShowReward;
					break;
				case StageData.PassStageAnimState.ShowReward:
					stageData.passStageAnimState = StageData.PassStageAnimState.ShowNewStageUI;
					break;
				case StageData.PassStageAnimState.ShowNewStageUI:
					stageData.passStageAnimState = StageData.PassStageAnimState.ShowUnlockCards;
					break;
				case StageData.PassStageAnimState.ShowUnlockCards:
					stageData.passStageAnimState = StageData.PassStageAnimState.ShowEnterNewStageCameraAnim;
					break;
				case StageData.PassStageAnimState.ShowEnterNewStageCameraAnim:
					stageData.passStageAnimState = StageData.PassStageAnimState.Finish;
					break;
				case StageData.PassStageAnimState.Finish: stageData.passStageAnimState = StageData.PassStageAnimState.Idle; break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Reporting only happens after a first full sequence has finished, because
			// isEnterNewStage is set when Finish is left. Leaving Idle or ShowPassStageAnim
			// reports stage id+1, and the other steps report id itself. Leaving
			// ShowEnterNewStageCameraAnim is never reported.
			if (stageData.isEnterNewStage && state != StageData.PassStageAnimState.ShowEnterNewStageCameraAnim) {
				var offset = state == StageData.PassStageAnimState.Idle
						|| state == StageData.PassStageAnimState.ShowPassStageAnim ? 1 : 0;
				Torrevan.DataReport.ReportMgr.ReportStage(stageData.id + offset, state);
			}

			if (state == StageData.PassStageAnimState.Finish) {
				stageData.isEnterNewStage = true;
			}
			Debug.Log($"OnCurrentPassStageAnimFinish {state} -> {stageData.passStageAnimState}");
			SetSingleton(stageData);
		}
		
		/// <summary>
		/// These three steps need no outside signal, so each one lasts until the next call of this
		/// method. After MoveCameraAndEntities, this runs Finish and then Idle on successive calls.
		/// </summary>
		public void LateUpdateHandlePassStageAnimState() {
			var stageData = GetSingleton<StageData>();
			if (stageData.passStageAnimState == StageData.PassStageAnimState.MoveCameraAndEntities 
					|| stageData.passStageAnimState == StageData.PassStageAnimState.ShowEnterNewStageCameraAnim 
					|| stageData.passStageAnimState == StageData.PassStageAnimState.Finish) {
				OnCurrentPassStageAnimFinish();
			}
		}
		
		protected override void OnUpdate() {
			var gridData = GetSingleton<GridData>();
			// Mine well entities are collected once, so every marker in the loop below can check
			// them.
			var mineWellsArray = mineWellsEntityQuery.ToEntityArray(Allocator.TempJob);
			// With every marker passed, the stage reaches the grid's top row.
			int rowTop = gridData.rowCount - 1;
			// int.MinValue marks that no passed marker has been seen yet.
			int rowBottom = int.MinValue;
			// Run on the main thread without Burst lets the lambda write the captured rowTop and
			// rowBottom. It also lets the lambda read components of the mine well entities.
			Entities.ForEach((ref PassStageData passStageData, in CellPosData cellPosData) => {
				if (passStageData.state == PassStageData.State.NotReady) {
					bool isAllOpen = true;
					// A marker becomes Ready when no unopened mine well sits at or below its row.
					// With no mine wells at all, it becomes Ready at once.
					if (mineWellsArray.Length > 0) {
						foreach (var mineWellsEntity in mineWellsArray) {
							if (GetComponent<MineWellsData>(mineWellsEntity).state != MineWellsData.State.Open
									&& GetComponent<CellPosData>(mineWellsEntity).row <= cellPosData.row) {
								isAllOpen = false;
								break;
							}
						}
					}
					if (isAllOpen) {
						passStageData.state = PassStageData.State.Ready;
					}
				}
				// Markers flagged this way can still change readiness, but they never shape the
				// stage's row range.
				if (passStageData.isNotAffectGridScope) {
					return;
				}
				// rowTop becomes the lowest row of any unpassed marker, and rowBottom the highest
				// row of any passed marker. Example: passed markers at rows 10 and 20 and an
				// unpassed marker at 30 give a bottom of 20 and a top of 30.
				if (passStageData.state != PassStageData.State.Passed) {
					if (cellPosData.row < rowTop) {
						rowTop = cellPosData.row;
					}
				} else if (cellPosData.row > rowBottom) {
					rowBottom = cellPosData.row;
				}
			}).WithoutBurst().Run();
			mineWellsArray.Dispose();
			
			// The stage data is only updated when at least one marker is passed; otherwise
			// rowBottom would still be int.MinValue.
			var isNewStage = rowBottom != int.MinValue;
			if (isNewStage) {
				var stageData = GetSingleton<StageData>();
				stageData.currentStageRowBottom = rowBottom;
				stageData.currentStageRowTop = rowTop;
				SetSingleton(stageData);
			}
		}
	}
}
