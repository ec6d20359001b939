/*
 * Runs one game session. It registers itself as ActiveWorld, starts loading config, entity prefabs
 * and audio, and counts the callbacks still pending. The last OnInitStepFinish triggers
 * OnInitFinish, which finds scene objects, builds the ECS World, one entity carrying every
 * singleton component, and the core systems. It then loads the stage config, and that callback
 * sets up grid and stage systems before invoking the caller's finish callback. Until
 * initFinishFlag is set, the singleton wrappers return defaults or log errors. Unity lifecycle
 * events are forwarded to systems that implement the matching interfaces.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Torrevan.Controller;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.Data.PlayerData;
using Torrevan.Display;
using Torrevan.PathFinding;
using Torrevan.UI;
using Unity.Entities;
using UnityEngine;
using Fenleno.Audio;
using Fenleno.Utils;
using GameObject = UnityEngine.GameObject;
using Grid = Torrevan.Display.Grid;

namespace Torrevan.ECS
{
    public class TorrevanWorld
    {
        #region Base Info

        public Mode mode;
        public ThemeType themeType;

        public World world;

        public EntityManager entityManager;

        /// <summary>
        /// display and prefab
        /// </summary>
        public EntityController entityController;

        /// <summary>
        /// config data
        /// </summary>
        public TorrevanCfgData cfgData;

        /// <summary>
        /// player data
        /// </summary>
        public TorrevanPlayerData playerData;
        public TimerData skipSimTimer;

        /// <summary>
        /// The world currently in use
        /// </summary>
        public static TorrevanWorld ActiveWorld { get; private set; }

        /// <summary>
        /// Total sub thread step need to init. When finished step count >= total step count, call OnInitFinish()
        /// </summary>
        private int totalInitStepCount;

        /// <summary>
        /// Finished sub thread step count
        /// </summary>
        private int finishedInitStepCount;

        /// <summary>
        /// Notify the expectation that this TorrevanWorld instance has been initialized
        /// </summary>
        private Action initFinishCallback;

        /// <summary>
        /// Ture: this world instance has been initialized and can be used in logic
        /// </summary>
        private bool initFinishFlag;

        public bool InitFinishFlag => initFinishFlag;

        /// <summary>
        /// Same value as InitFinishFlag. It is true from OnInitFinish until Destroy.
        /// </summary>
        public bool IsPlaying => initFinishFlag;

        #region Singleton

        /// <summary>
        /// Created in OnInitFinish with all singleton component types. GetSingleton, SetSingleton
        /// and GetBuffEffectData read it directly.
        /// </summary>
        public Entity singletonEntity;

        #endregion

        #region Displayers

        public Grid grid;
        public GameObject planetGameObject;
        public Planet planet;
        public GroundCameraController cameraController;
        public Canvas canvas;
        public PathFinder pathFinder;

        #endregion

        #endregion

        #region World

        /// <summary>
        /// ActiveWorld is set before Init so that systems created during OnInitFinish pick up this
        /// instance in TorrevanSystem.OnCreate. Any previous active world is simply replaced.
        /// </summary>
        public static TorrevanWorld CreateNewWorld(Mode mode, ThemeType themeType, Action finishCallback)
        {
            TorrevanWorld world = new TorrevanWorld();
            ActiveWorld = world;
            world.mode = mode;
            world.themeType = themeType;

            world.Init(finishCallback);
            return world;
        }

        public void Destroy()
        {
            initFinishFlag = false;
            // Clears the flag first so that the wrappers stop using the entity manager.
            // DisposeAllWorlds then disposes every World, not only this one.
            World.DisposeAllWorlds();
            Singleton<ResMgr>.Instance.ReleaseAllCachedAssets();
            ActiveWorld = null;
        }

        public void Init(Action finishCallback)
        {
            finishedInitStepCount = 0;
            totalInitStepCount = 0;
            initFinishCallback = finishCallback;

            playerData = new TorrevanPlayerData();
            // The four counted steps (this, the next increment and the += 2 below) are totals that
            // match the four callbacks calling OnInitStepFinish: config loaded,
            // entityController.Init done, audio preloaded and music preloaded. The synchronous
            // constructions report nothing themselves.
            totalInitStepCount++;

            entityController = new EntityController(this);
            totalInitStepCount++;

            cfgData = new TorrevanCfgData();
            cfgData.Init();
            {
                cfgData.StartLoad(true, (progress, msg) =>
                {
                    // Progress below 1 is ignored. At completion, the config step is counted and
                    // entityController.Init starts, and its own completion counts another step.
                    if (progress >= 1)
                    {
                        OnInitStepFinish();

                        entityController.Init(cfgData, OnInitStepFinish);
                    }
                });
            }
            totalInitStepCount += 2;

            {
                // The loaded prefab's AudioPool lists the music and sounds to preload. Music 1,
                // preloaded below, is the one OnInitFinish plays.
                Singleton<ResMgr>.Instance.LoadAsync<GameObject>("P_AudioPool", (asset, errorMsg, param) =>
                {
                    AudioPool audioPool = asset.GetComponent<AudioPool>();
                    Singleton<AudioMgr>.Instance.PreloadAudio(audioPool.musics, audioPool.sounds, (progress) =>
                    {
                        if (progress >= 1)
                        {
                            OnInitStepFinish();
                        }
                    });
                    Singleton<AudioMgr>.Instance.PreLoadMusic(1, (musicAsset, musicErrorMsg, musicParam) =>
                    {
                        OnInitStepFinish();
                    },
                        "Null",
                        ResMgr.AssetReleaseTiming.SceneOnEnter);
                },
                    null,
                    "Any",
                    ResMgr.AssetReleaseTiming.SceneOnExit
                );
            }
        }

        private void OnInitStepFinish()
        {
            finishedInitStepCount++;
            // Example: with a total of 4, the fourth report triggers OnInitFinish.
            if (finishedInitStepCount >= totalInitStepCount)
            {
                OnInitFinish();
            }
        }

        private void OnInitFinish()
        {
            UITool.ScreenFit3DCamera(
                GameObject.FindWithTag("CameraController")?.GetComponentInChildren<Camera>(true),
                0.5625f,
                0.5625f,
                0.45f);

            Singleton<AudioMgr>.Instance.PlayMusic(1, true);
            
            // grid and cameraController stay null when no object carries the tag, because the
            // lookups are null-conditional.
            grid = GameObject.FindGameObjectWithTag("Grid")?.GetComponent<Grid>();
            
            planetGameObject = GameObject.FindGameObjectWithTag("Planet");
            if (planetGameObject)
            {
                planet = planetGameObject.GetComponent<Planet>();
            }

            cameraController = GameObject.FindGameObjectWithTag("CameraController")
                ?.GetComponent<GroundCameraController>();

            // The path finder is taken from the entityController's displayer of type PathFinder
            // with index 0.
            pathFinder = (PathFinder) entityController.GetDisplayer(EntityType.PathFinder, 0);

            canvas = GameObject.FindGameObjectWithTag("Canvas").GetComponent<Canvas>();

            // The world is named "TorrevanWorld." followed by the theme's enum name.
            world = DefaultWorldInitialization.Initialize("TorrevanWorld." + System.Enum.GetName(typeof(ThemeType),
                themeType));

            entityManager = world.EntityManager;
            // Prefab conversion comes after world creation because it needs this World's entity
            // manager.
            entityController.ConvertPrefabsToEntities();

            // Systems reach these components through GetSingleton by type, so each type may exist
            // on only this one entity. The grid's and buffs' dynamic buffers start on it too.
            singletonEntity = entityManager.CreateEntity(typeof(SingletonTag), typeof(GridData), typeof(CellData),
                typeof(InputStateData),
                typeof(GoldAnimData), typeof(DragEntityData), typeof(StageData), typeof(BagData),
                typeof(SkipTimeFlagData),
                typeof(SkipTimeData), typeof(AFKData), typeof(SpawnWorkerData), typeof(SpawnSupplyData),
                typeof(SpawnRewardData), typeof(SpawnMineFieldData),
                typeof(OpenChestData), typeof(BagItemData), typeof(BuffEffectData), typeof(CardUpgradeData),
                typeof(BuildingAdvanceGoldMultipleData), typeof(SpawnGuideData));

            var simulationGroup = world.GetOrCreateSystem<SimulationSystemGroup>();
            // ScrollGroundCameraSystem is explicitly added to the simulation group, and the group
            // is re-sorted so it takes its place in the update order.
            simulationGroup.AddSystemToUpdateList(world.CreateSystem<ScrollGroundCameraSystem>());
            simulationGroup.SortSystems();

            world.GetOrCreateSystem<ClearDirtyStateSystem>();
            world.GetOrCreateSystem<RecycleEntitySystem>();

            // Bag, persistent storage and buff systems are initialised in this order, before the
            // flag is set.
            world.GetOrCreateSystem<BagSystem>().Init();
            world.GetOrCreateSystem<PersistentStorageSystem>().Init();
            world.GetOrCreateSystem<BuffSystem>().Init();

            // Set before the stage load so that the GetSingleton<StageData> calls below pass the
            // IsPlaying check.
            initFinishFlag = true;

            cfgData.LoadStageCfgData(themeType, this.GetSingleton<StageData>().id, () =>
            {
                StageData stageData = this.GetSingleton<StageData>();
                stageData.State = StageData.StageState.InitStage;
                stageData.isPassSubStage = false;
                stageData.passStageAnimState = StageData.PassStageAnimState.ShowEnterNewStageCameraAnim;
                // StageData is a struct copy, so its changed state is written back explicitly
                // before the grid and stage systems read it.
                this.SetSingleton(stageData);

                world.GetOrCreateSystem<InitGridSystem>().Init();
                world.GetOrCreateSystem<InitStageSystem>().Init();
                // AFKSystem.OnResume runs only once the timestamp sync reports back.
                world.GetOrCreateSystem<TimestampSystem>().SyncTimestamp(() =>
                {
                    world.GetOrCreateSystem<AFKSystem>().OnResume();
                });

                //init finish now, reset init count variables
                finishedInitStepCount = 0;
                totalInitStepCount = 0;
                // The callback is cleared after it is invoked so it fires once. The step counters
                // are reset above for a later Init.
                initFinishCallback?.Invoke();
                initFinishCallback = null;
            });
        }

        #endregion

        #region "Editor and Player Application Lifecycle Listener"

        /// <summary>
        /// 编辑器和玩家的应用程序生命周期监听器。
        /// Application lifecycle listener for the editor and the player.
        /// </summary>
        public void LateUpdate()
        {
            // The pattern fails for a null or disposed world, so these handlers do nothing before
            // OnInitFinish or after Destroy.
            if (world is not {IsCreated: true})
            {
                return;
            }

            foreach (var system in world.Systems)
            {
                // Only systems that implement ILateUpdateSystem are updated here, in World.Systems
                // order.
                if (system is ILateUpdateSystem)
                {
                    system.Update();
                }
            }
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            Debug.Log($"OnApplicationPause:{pauseStatus}");
            if (world is not {IsCreated: true})
            {
                return;
            }

            foreach (var system in world.Systems)
            {
                // Each system implementing IApplicationLifecycleListener receives the pause state,
                // in World.Systems order.
                if (system is IApplicationLifecycleListener listener)
                {
                    listener.OnApplicationPause(pauseStatus);
                }
            }
        }

        public void OnApplicationQuit()
        {
            Debug.Log("OnApplicationQuit");
            if (world is not {IsCreated: true})
            {
                return;
            }

            foreach (var system in world.Systems)
            {
                if (system is IApplicationLifecycleListener listener)
                {
                    listener.OnApplicationQuit();
                }
            }
        }

        #endregion

        #region EntityManager Wrapper

        public T GetSingleton<T>() where T : struct, IComponentData
        {
            // Before initialization this logs and returns zeroed data instead of touching the
            // entity manager.
            if (!IsPlaying)
            {
                Debug.LogError("Call TorrevanWorld.GetSingleton while not ready for playing");
                return default(T);
            }

            return entityManager.GetComponentData<T>(singletonEntity);
        }

        public void SetSingleton<T>(T comp) where T : struct, IComponentData
        {
            // Unlike GetSingleton, this only logs and then proceeds with the write.
            if (!IsPlaying)
            {
                Debug.LogError("Call TorrevanWorld.SetSingleton while not ready for playing");
            }

            entityManager.SetComponentData(singletonEntity, comp);
        }

        /// <summary>
        /// One query per component type, created on first request and reused for the life of this
        /// object.
        /// </summary>
        private readonly Dictionary<Type, EntityQuery> entityQueryCache =
            new Dictionary<Type, EntityQuery>();

        public Entity GetSingletonEntityWithEntityQuery<T>() where T : struct, IComponentData
        {
            if (!IsPlaying) return default(Entity);

            Type componentType = typeof(T);
            EntityQuery entityQuery;

            if (!entityQueryCache.TryGetValue(componentType, out entityQuery))
            {
                entityQuery = entityManager.CreateEntityQuery(componentType);
                entityQueryCache.Add(componentType, entityQuery);
            }

            // GetSingletonEntity throws unless exactly one entity matches the query.
            return entityQuery.GetSingletonEntity();
        }

        public T GetSingletonWithEntityQuery<T>() where T : struct, IComponentData
        {
            if (!IsPlaying) return default(T);

            Type componentType = typeof(T);
            EntityQuery entityQuery;

            if (!entityQueryCache.TryGetValue(componentType, out entityQuery))
            {
                entityQuery = entityManager.CreateEntityQuery(componentType);
                entityQueryCache.Add(componentType, entityQuery);
            }

            return entityQuery.GetSingleton<T>();
        }

        public GridData GetGridData()
        {
            return this.GetSingleton<GridData>();
        }

        /// <summary>
        /// GridData contains the cell data.
        /// GridData包含单元格数据。
        ///
        /// The Capacity of a CellData buffer equal to the cell count.
        /// CellData缓冲区的容量等于单元格数。
        /// </summary>
        /// <param name="gridEntity">The Entity contains the cell buffer</param>
        /// <returns></returns>
        public CellData GetCellDataFromGridEntity(Entity gridEntity)
        {
            DynamicBuffer<CellData> buffer = entityManager.GetBuffer<CellData>(gridEntity);
            // Returns only the buffer's first element. An empty buffer makes the indexer throw.
            return buffer[0];
        }

        /// <summary>
        /// CellData stores the element how many cell data it takes.
        /// CellData用来存储元素占据几个单元格.
        /// </summary>
        /// <param name="cellElementEntity">The Entity that takes cells</param>
        /// <returns></returns>
        public CellPosData GetCellPosData(Entity cellElementEntity)
        {
            return entityManager.GetComponentData<CellPosData>(cellElementEntity);
        }

        public BuffEffectData GetBuffEffectData(BuffType buffType)
        {
            // Uses the same BuffType indexing as TorrevanSystem.GetBuffEffectData, reading
            // singletonEntity directly.
            DynamicBuffer<BuffEffectData> buffer = entityManager.GetBuffer<BuffEffectData>(singletonEntity);
            return buffer[(int) buffType];
        }

        #endregion
    }
}
