/*
 * ECS system that drives the ground camera and the stage-clear UI from stage state.
 * OnInitStageDidFinish calls SetupTrackPosLimit, which finds the camera controller, records the
 * camera and base-field origins, and caps camera travel at the exit. OnUpdate does nothing until
 * that controller exists. Each update it either jumps the camera animation to its end or defers it
 * until no chests are open, keeps the camera offset in step with base-field movement, and plays
 * the clear animation once per Passing phase.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Torrevan.ECS;

namespace Torrevan.Display
{
	[UpdateAfter(typeof(PassStageMoveEntitiesSystem))]
	[UpdateAfter(typeof(ExitStateSystem))]
	public class StageCameraAnimationSystem : TorrevanSystem, Torrevan.ECS.IStageInitStateListener
	{
		EntityQuery baseFieldEntityQuery;
		EntityQuery exitEntityQuery;
		GroundCameraController groundCameraController;
		Vector3 baseFieldOriginPosition;
		Vector3 cameraOriginPosition;
		bool playEnterAnimFlag;
		UI.StageClear stageClearAnimator;
		bool isPlayingClearStageAnimation;
		protected override void OnCreate()
		{
			base.OnCreate();

			// Both queries are used through GetSingletonEntity, which expects exactly one matching
			// entity.
			baseFieldEntityQuery = EntityManager.CreateEntityQuery(typeof(BaseFieldData));
			exitEntityQuery = EntityManager.CreateEntityQuery(typeof(ExitData));

			GameObject goStageClear = GameObject.FindGameObjectWithTag("StageClear");
			if (goStageClear)
			{
				stageClearAnimator = goStageClear.GetComponent<UI.StageClear>();
				stageClearAnimator.Init();
			}
			else if (torrevanWorld.themeType == Data.Enum.ThemeType.Main)
			{
				Debug.LogError("Cannot find StageClear GameObject!");
			}
		}
		protected override void OnUpdate()
		{
			// Assigned only in SetupTrackPosLimit, so updates are skipped until a stage init has
			// finished.
			if (!groundCameraController)
			{
				return;
			}

			Entity stageEntity = GetSingletonEntity<ECS.SingletonTag>();
			ECS.StageData stageData = GetComponent<ECS.StageData>(stageEntity);
			if (stageData.passStageAnimState == StageData.PassStageAnimState.ShowEnterNewStageCameraAnim)
			{
				if (stageClearAnimator)
				{
					stageClearAnimator.PlayInGameAnimation();
				}
				groundCameraController.Position = 0f;
				// For a new stage the animation waits for the flag below. Otherwise the animator
				// jumps to normalized time 1, updates once to apply that end pose, and is disabled
				// so the pose holds.
				if (stageData.isEnterNewStage)
				{
					playEnterAnimFlag = true;
				}
				else
				{
					groundCameraController.animator.Play(0, -1, 1f);
					groundCameraController.animator.Update(Time.DeltaTime);
					groundCameraController.animator.enabled = false;
				}
			}

			if (playEnterAnimFlag)
			{
				// Starts the enter animation only after every OpenChestData entry is gone. The
				// animator restarts from the beginning and the base field is flagged to play its
				// born animation.
				DynamicBuffer<ECS.OpenChestData> openChestDatas = GetBuffer<ECS.OpenChestData>(stageEntity);
				if (openChestDatas.Length == 0)
				{
					playEnterAnimFlag = false;
					groundCameraController.animator.enabled = true;
					groundCameraController.animator.Play(0);
					Entity baseFieldEntity = baseFieldEntityQuery.GetSingletonEntity();
					BaseFieldData baseFieldData = GetComponent<BaseFieldData>(baseFieldEntity);
					baseFieldData.playBornAnimFlag = true;
					SetComponent<BaseFieldData>(baseFieldEntity, baseFieldData);
				}
			}
			// The camera moves by the base field's displacement. With the camera origin at
			// (0,5,-5) and the base field moved from (0,0,0) to (0,0,10), the target is (0,5,5),
			// which is then mapped to a path position. This also applies when resuming a stage
			// whose bottom row is not 0.
			if (stageData.passStageAnimState == StageData.PassStageAnimState.MoveCameraAndEntities ||
				(stageData.State == StageData.StageState.InitFinish && !stageData.isEnterNewStage && stageData.currentStageRowBottom != 0))
			{
				Entity baseFieldEntity = baseFieldEntityQuery.GetSingletonEntity();
				DisplayerBase baseFieldDisplayer = torrevanWorld.entityController.GetDisplayer(baseFieldEntity);
				Vector3 cameraPos = cameraOriginPosition + baseFieldDisplayer.CachedTransform.position - baseFieldOriginPosition;
				float position = groundCameraController.GetPosition(cameraPos);
				groundCameraController.Position = position;
			}

			if (stageData.State == StageData.StageState.Passing)
			{
				// The guard plays the clear animation once per Passing run. Leaving Passing resets
				// it, so the next Passing plays it again.
				if (!isPlayingClearStageAnimation)
				{
					isPlayingClearStageAnimation = true;
					if (stageClearAnimator)
					{
						stageClearAnimator.PlayStageClearAnimation();

					}
				}
			}
			else
			{
				if (stageData.State == StageData.StageState.Passed)
				{
					if (stageClearAnimator)
					{
						stageClearAnimator.PlayInGameAnimation();
					}
				}
				isPlayingClearStageAnimation = false;
			}
		}

		public void SetupTrackPosLimit()
		{
			Entity exitEntity = Entity.Null;
			// The exit is optional. Without one, the camera gets no maxPos or exit offset below.
			if (exitEntityQuery.CalculateEntityCount() > 0)
			{
				exitEntity = exitEntityQuery.GetSingletonEntity();
				ExitData exitData = GetComponent<ExitData>(exitEntity);
				// Without a StageClear object the exit keeps its own launch duration.
				if (stageClearAnimator)
					exitData.launchDuration = stageClearAnimator.animDuration;
				SetComponent<ExitData>(exitEntity, exitData);
			}

			GameObject goCameraController = GameObject.FindGameObjectWithTag("CameraController");
			groundCameraController = goCameraController?.GetComponent<GroundCameraController>();
			if (!groundCameraController)
			{
				return;
			}

			// Resetting Position to 0 first makes the recorded camera origin the start of the
			// path.
			groundCameraController.Position = 0f;
			cameraOriginPosition = groundCameraController.path.EvaluatePosition(groundCameraController.Position);
			Entity baseFieldEntity = baseFieldEntityQuery.GetSingletonEntity();
			DisplayerBase baseFieldDisplayer = torrevanWorld.entityController.GetDisplayer(baseFieldEntity);
			baseFieldOriginPosition = baseFieldDisplayer.CachedTransform.position;

			if (exitEntity != Entity.Null)
			{
				CellPosData cellPosData = GetComponent<CellPosData>(exitEntity);
				DisplayerBase displayer = torrevanWorld.entityController.GetDisplayer(exitEntity);
				Vector3 cameraPos = displayer.CachedTransform.position + cameraOriginPosition - baseFieldOriginPosition;
				groundCameraController.maxPos = groundCameraController.GetPosition(cameraPos);
				// The offset scales with the exit row: row 16 or lower gives -0.33, row 44 or
				// higher gives 0, and row 30 gives halfway, -0.165.
				groundCameraController.exitLimitOffsetPos = Mathf.Lerp(-0.33f, 0f, Mathf.InverseLerp(16f, 44f, cellPosData.row));
			}
		}

		public void OnInitStageDidFinish()
		{
			// Clearing the flag keeps a pending enter animation from an earlier stage from firing
			// after re-init.
			playEnterAnimFlag = false;
			SetupTrackPosLimit();
		}
	}
}
