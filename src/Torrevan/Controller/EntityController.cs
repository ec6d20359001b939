/*
 * Loads prefabs through Addressables and pairs each ECS entity with a GameObject view (a
 * displayer) and, optionally, a path-finding object. Init queues the loads: ECS prefabs go into
 * entityPrefabDict and view prefabs into displayerPrefabDict, both keyed by entity type and then
 * by int id. It calls back once every queued load has finished. ConvertPrefabsToEntities then
 * turns the ECS prefabs into prefab entities. GetEntity instantiates one of those entities,
 * attaches a displayer and records both, so that recycling can later destroy the view, any
 * path-finding object and the entity together. Recycling can happen at once, or be deferred until
 * DoRecycleEntities runs.
 */
using System;
using System.Collections.Generic;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Fenleno.Utils;
using Entity = Unity.Entities.Entity;
using GameObject = UnityEngine.GameObject;
using Object = UnityEngine.Object;
using Unity.Entities;
using Torrevan.Data.Config;
using Torrevan.Display;
using Torrevan.PathFinding;
using UnityEngine.ResourceManagement.Exceptions;

namespace Torrevan.Controller
{
    public class EntityController
    {
        /// <summary>
        /// The ECS world whose world and entityManager create, convert and destroy the entities
        /// here.
        /// </summary>
        private readonly TorrevanWorld torrevanWorld;
        /// <summary>
        /// View prefabs, keyed by entity type and then displayer id; Init fills it.
        /// </summary>
        private readonly Dictionary<EntityType, Dictionary<int, GameObject>> displayerPrefabDict;
        /// <summary>
        /// ECS prefab GameObjects keyed by type and id; Init loads only id 0 for each type.
        /// </summary>
        private readonly Dictionary<EntityType, Dictionary<int, GameObject>> entityPrefabDict;
        /// <summary>
        /// Converted prefab entities by type and id; ConvertPrefabsToEntities rebuilds it from
        /// entityPrefabDict, and GetEntity reads it.
        /// </summary>
        private readonly Dictionary<EntityType, Dictionary<int, Entity>> prefabEntityDict;
        /// <summary>
        /// The view that GetEntity attached to each entity; RecycleEntityImmediately removes the
        /// entry and destroys the view.
        /// </summary>
        private readonly Dictionary<Entity, DisplayerBase> entityDisplayerDict;
        /// <summary>
        /// Path-finding objects bound to entities, added by GetPathFindingEntity(Entity, ...).
        /// </summary>
        private readonly Dictionary<Entity, DisplayerBase> entityPathFindingEntityDict;
        /// <summary>
        /// Entities queued by RecycleEntity and destroyed in DoRecycleEntities.
        /// </summary>
        private readonly HashSet<Entity> entitiesToBeRemove;
        /// <summary>
        /// Every entity returned by GetEntity that has not been recycled yet.
        /// </summary>
        private readonly HashSet<Entity> allEntities;
        /// <summary>
        /// Live displayers grouped by type; GetDisplayer adds them and the recycle methods remove
        /// them.
        /// </summary>
        public readonly Dictionary<EntityType, HashSet<DisplayerBase>> displayerSetDict;
        
        /// <summary>
        /// Finished loads against loads queued since Init began; OnAssetLoaded compares the two.
        /// </summary>
        private int loadedCount;
        private int totalCount;
        /// <summary>
        /// Invoked once, when loadedCount catches up with totalCount.
        /// </summary>
        private Action initFinishCallback;

        public EntityController(TorrevanWorld torrevanWorld)
        {
            this.torrevanWorld = torrevanWorld;
            displayerPrefabDict = new Dictionary<EntityType, Dictionary<int, GameObject>>();
            entityPrefabDict = new Dictionary<EntityType, Dictionary<int, GameObject>>();
            prefabEntityDict = new Dictionary<EntityType, Dictionary<int, Entity>>();
            entityDisplayerDict = new Dictionary<Entity, DisplayerBase>();
            entityPathFindingEntityDict = new Dictionary<Entity, DisplayerBase>();
            displayerSetDict = new Dictionary<EntityType, HashSet<DisplayerBase>>();
            entitiesToBeRemove = new HashSet<Entity>();
            allEntities = new HashSet<Entity>();
        }

        /// <summary>
        /// Stores the callback and queues loads only after Addressables has initialized. No
        /// LoadPrefab call here passes a callback, so every completion goes to OnAssetLoaded. For
        /// example, 11 ECS prefabs, 30 fixed views, one view per tile of a listed type and one per
        /// worker config add up to totalCount. The callback fires when that many loads have
        /// completed.
        /// </summary>
        public void Init(TorrevanCfgData cfgData, Action callback)
        {
            this.initFinishCallback = callback;
            Addressables.InitializeAsync().Completed += (locator) =>
            {
                // Reset here rather than in the constructor, so a second Init counts from zero
                // again.
                totalCount = 0;
                loadedCount = 0;
                // entity
                LoadPrefab("ECS/P_ECS_Worker.prefab", this.entityPrefabDict, EntityType.Worker, 0);
                LoadPrefab("ECS/P_ECS_Mine.prefab", this.entityPrefabDict, EntityType.Mine, 0);
                LoadPrefab("ECS/P_ECS_BaseField.prefab", this.entityPrefabDict, EntityType.BaseField, 0);
                LoadPrefab("ECS/P_ECS_MineField.prefab", this.entityPrefabDict, EntityType.MineField, 0);
                LoadPrefab("ECS/P_ECS_Supply.prefab", this.entityPrefabDict, EntityType.Supply, 0);
                LoadPrefab("ECS/P_ECS_Reward.prefab", this.entityPrefabDict, EntityType.Reward, 0);
                LoadPrefab("ECS/P_ECS_UnloadPoint.prefab", this.entityPrefabDict, EntityType.UnloadPoint, 0);
                LoadPrefab("ECS/P_ECS_Obstacle.prefab", this.entityPrefabDict, EntityType.Obstacle, 0);
                LoadPrefab("ECS/P_ECS_MineWells.prefab", this.entityPrefabDict, EntityType.MineWells, 0);
                LoadPrefab("ECS/P_ECS_Exit.prefab", this.entityPrefabDict, EntityType.Exit, 0);
                LoadPrefab("ECS/P_ECS_CheckPoint.prefab", this.entityPrefabDict, EntityType.CheckPoint, 0);
                // displayer
                LoadPrefab("ThemeMain/Worker/P_Worker_Controller.prefab", this.displayerPrefabDict, EntityType.Worker, 0);
                LoadPrefab("ThemeMain/Supply/P_Supply_00.prefab", this.displayerPrefabDict, EntityType.Supply, EntityID.SUPPLY_WORKER);
                LoadPrefab("ThemeMain/Supply/P_Supply_01.prefab", this.displayerPrefabDict, EntityType.Supply, EntityID.SUPPLY_LIZARD);
                LoadPrefab("ThemeMain/Supply/P_Supply_02.prefab", this.displayerPrefabDict, EntityType.Supply, EntityID.SUPPLY_RANDOM);
                LoadPrefab("ThemeMain/Planet/P_Cell.prefab", this.displayerPrefabDict, EntityType.Cell, EntityID.CELL_GRID);
                LoadPrefab("ThemeMain/Planet/P_DragCell.prefab", this.displayerPrefabDict, EntityType.Cell, EntityID.CELL_DRAG);
                LoadPrefab("ThemeMain/Planet/P_FlagCell.prefab", this.displayerPrefabDict, EntityType.Cell, EntityID.CELL_FLAG);
                LoadPrefab("ThemeMain/Planet/P_MergeableCell.prefab", this.displayerPrefabDict, EntityType.Cell, EntityID.CELL_MERGEABLE);
                LoadPrefab("ThemeMain/Reward/P_RewardGold.prefab", this.displayerPrefabDict, EntityType.Reward, EntityID.REWARD_GOLD);
                LoadPrefab("ThemeMain/Reward/P_RewardTechnology.prefab", this.displayerPrefabDict, EntityType.Reward, EntityID.REWARD_TECH);
                LoadPrefab("ThemeMain/Reward/P_Chest_01.prefab", this.displayerPrefabDict, EntityType.Reward, EntityID.REWARD_CHEST_SMALL);
                LoadPrefab("ThemeMain/Reward/P_Chest_02.prefab", this.displayerPrefabDict, EntityType.Reward, EntityID.REWARD_CHEST_MIDDLE);
                LoadPrefab("ThemeMain/Reward/P_Chest_03.prefab", this.displayerPrefabDict, EntityType.Reward, EntityID.REWARD_CHEST_BIG);
                LoadPrefab("PathFinding/P_PathFinder.prefab", this.displayerPrefabDict, EntityType.PathFinder, 0);
                LoadPrefab("PathFinding/P_PathFinding_AI.prefab", this.displayerPrefabDict, EntityType.PathFindingEntity, (int)PathFindingEntityType.AI);
                LoadPrefab("PathFinding/P_PathFinding_Obstacle.prefab", this.displayerPrefabDict, EntityType.PathFindingEntity, (int)PathFindingEntityType.Obstacle);
                LoadPrefab("PathFinding/P_PathFinding_Target.prefab", this.displayerPrefabDict, EntityType.PathFindingEntity, (int)PathFindingEntityType.Target);
                LoadPrefab("UI/P_LevelDisplayer.prefab", this.displayerPrefabDict, EntityType.UIElement, EntityID.UI_ELEMENT_LEVEL);
                LoadPrefab("UI/P_RemainTimeDisplayer.prefab", this.displayerPrefabDict, EntityType.UIElement, EntityID.UI_ELEMENT_REMAIN_TIME);
                LoadPrefab("UI/P_RemainTimeMineFieldDisplayer.prefab", this.displayerPrefabDict, EntityType.UIElement, EntityID.UI_ELEMENT_MINEFIELD_REMAIN_TIME);
                LoadPrefab("UI/P_GoldAnimItem.prefab", this.displayerPrefabDict, EntityType.UIElement, EntityID.UI_ELEMENT_GOLD_ANIM_ITEM);
                LoadPrefab("UI/P_BuildingDisplayer.prefab", this.displayerPrefabDict, EntityType.UIElement, EntityID.UI_ELEMENT_BUILDING);
                LoadPrefab("UI/P_BuildingDisplayerBaseField.prefab", this.displayerPrefabDict, EntityType.UIElement, EntityID.UI_ELEMENT_BUILDING_BASE_FIELD);
                LoadPrefab("UI/P_UnlockBuildingButton.prefab", this.displayerPrefabDict, EntityType.UIElement, EntityID.UI_ELEMENT_BUILDING_UNLOCK_BUTTON);
                LoadPrefab("UI/P_ItemBuildingAdvanceGoldMultiple.prefab", this.displayerPrefabDict, EntityType.UIElement, EntityID.UI_ELEMENT_BUILDING_ADVANCE_GOLDMULTIPLE);
                LoadPrefab("UI/P_ExitBuildingButton.prefab", this.displayerPrefabDict, EntityType.UIElement, EntityID.UI_ELEMENT_BUILDING_EXIT_BUTTON);
                LoadPrefab("Effect/P_FX_Mergeable.prefab", this.displayerPrefabDict, EntityType.Effect, EntityID.EFFECT_MERGEABLE);
                LoadPrefab("Effect/P_FX_Mine_Blast.prefab", this.displayerPrefabDict, EntityType.Effect, EntityID.EFFECT_MINE_BLAST);
                LoadPrefab("Effect/P_FX_Mine_Broken.prefab", this.displayerPrefabDict, EntityType.Effect, EntityID.EFFECT_MINE_BROKEN);
                LoadPrefab("Effect/P_FX_MineTech_Broken.prefab", this.displayerPrefabDict, EntityType.Effect, EntityID.EFFECT_MINETECH_BROKEN);
                // Tile views come from config: the entity type picks the folder, the tile name
                // picks the file, and the tile id is the key.
                foreach (var tileCfgData in cfgData.entityCfgData.tiles)
                {
                    string address = null;
                    switch (tileCfgData.EntityType)
                    {
                        case EntityType.Mine:
                            address = "ThemeMain/Mine/" + tileCfgData.name + ".prefab";
                            break;
                        case EntityType.Obstacle:
                            address = "ThemeMain/Obstacle/" + tileCfgData.name + ".prefab";
                            break;
                        case EntityType.MineField:
                        case EntityType.BaseField:
                        case EntityType.CheckPoint:
                        case EntityType.Exit:
                        case EntityType.UnloadPoint:
                        case EntityType.MineWells:
                            address = "ThemeMain/Building/" + tileCfgData.name + ".prefab";
                            break;
                    }

                    // Tile types not listed in the switch have no view and queue no load.
                    if (address != null)
                    {
                        LoadPrefab(address,
                            this.displayerPrefabDict,
                            tileCfgData.EntityType,
                            tileCfgData.id);
                    }
                }

                // Worker renderer views are keyed by worker level, so two configs with the same
                // level hit the duplicate-id Add.
                foreach (var workerCfgData in cfgData.workCfgDataList)
                {
                    LoadPrefab("ThemeMain/Worker/" + workerCfgData.prefab + ".prefab",
                    this.displayerPrefabDict,
                    EntityType.WorkerRenderer,
                    workerCfgData.level);
                }
            };
        }
        
        /// <summary>
        /// Counts the load before it starts, so completion checks already include it. When a
        /// callback is given, completion calls it instead of OnAssetLoaded, and loadedCount does
        /// not advance.
        /// </summary>
        public void LoadPrefab(string address, Dictionary<EntityType, Dictionary<int, GameObject>> prefabs, EntityType entityType, int id, Action callback = null)
        {
            totalCount++;
            Addressables.LoadAssetAsync<GameObject>(address).Completed += (handle) =>
            {
                // Creates the inner dictionary for a type the first time that type is loaded.
                if (!prefabs.TryGetValue(entityType, out var prefabDict))
                {
                    prefabDict = new Dictionary<int, GameObject>();
                    prefabs.Add(entityType, prefabDict);
                }

                // Throws on a duplicate id for the same type. A failed load (logged by Addressables)
                // adds nothing but still counts, so Init completes.
                if (handle.Result != null)
                    prefabDict.Add(id, handle.Result.gameObject);

                if (callback != null)
                {
                    callback.Invoke();
                }
                else
                {
                    OnAssetLoaded();
                }
            };
        }

        /// <summary>
        /// Must run after Init completes; rebuilds every prefab entity from entityPrefabDict and tags
        /// each with its EntityType.
        /// </summary>
        public void ConvertPrefabsToEntities()
        {
            // Conversion targets the controller's world, so the prefab entities live in that
            // world.
            var converSetting = GameObjectConversionSettings.FromWorld(torrevanWorld.world, null);
            EntityManager entityManager = torrevanWorld.world.EntityManager;
            // Cleared first, so a repeat call replaces the old entries instead of throwing on
            // duplicate keys.
            this.prefabEntityDict.Clear();
            foreach (var keyValue in entityPrefabDict)
            {
                var entityIdPairs = new Dictionary<int, Entity>();
                this.prefabEntityDict.Add(keyValue.Key, entityIdPairs);
                foreach (var idGameObjectPair in keyValue.Value)
                {
                    // Each GameObject hierarchy becomes a prefab entity that GetEntity later
                    // instantiates.
                    Entity entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(idGameObjectPair.Value, converSetting);
                    var entityTypeData = new EntityTypeData
                    {
                        entityType = keyValue.Key
                    };
                    // If conversion already added EntityTypeData, its value is overwritten with
                    // the dictionary's type.
                    if (!entityManager.HasComponent<EntityTypeData>(entity))
                        entityManager.AddComponentData(entity, entityTypeData);
                    else
                        entityManager.SetComponentData(entity, entityTypeData);
                    
                    entityIdPairs.Add(idGameObjectPair.Key, entity);
                }
            }
        }
        
        /// <summary>
        /// Also the default completion step for LoadPrefab. It compares with &gt;= and clears the
        /// callback after invoking it, so the callback fires only once.
        /// </summary>
        public void OnAssetLoaded()
        {
            loadedCount++;
            if (loadedCount >= totalCount)
            {
                this.initFinishCallback?.Invoke();
                this.initFinishCallback = null;
            }
        }

        /// <summary>
        /// Instantiates the prefab entity for entityType and entityId, attaches the displayer found
        /// by displayerId, and records the entity in allEntities. A negative displayerId means "use
        /// entityId". For example, GetEntity(EntityType.Worker, -1) uses entity prefab Worker/0 and
        /// displayer Worker/0. GetEntity(EntityType.Supply, EntityID.SUPPLY_LIZARD) uses entity
        /// prefab Supply/0 with the lizard view.
        /// </summary>
        public Entity GetEntity(EntityType entityType, int displayerId, int entityId = 0)
        {
            Entity entity;
            if (this.prefabEntityDict.TryGetValue(entityType, out var typeDict) && 
                typeDict.TryGetValue(entityId, out var prefabEntity))
            {
                // Each call clones the prefab entity, so every returned entity is a new one.
                entity = torrevanWorld.entityManager.Instantiate(prefabEntity);
            }
            else
            {
                // A missing prefab is logged and an empty entity is created instead, so the caller
                // still gets an entity back.
                Debug.LogError($"Cannot find entity prefab of entityType:{entityType} entityId:{entityId}");
                entity = torrevanWorld.entityManager.CreateEntity();
            }

            if (displayerId < 0)
            {
                displayerId = entityId;
            }
            var dispplayer = this.GetDisplayer(entityType, displayerId);
            // Without a displayer the entity is still tracked in allEntities, just not in
            // entityDisplayerDict.
            if (dispplayer != null)
            {
                dispplayer.InitEntity(entity);
                // Add would throw for an entity already in the map; a freshly created entity is
                // not in it.
                this.entityDisplayerDict.Add(entity, dispplayer);
            }
            this.allEntities.Add(entity);
            return entity;
        }
        
        /// <summary>
        /// Instantiates a view prefab, tags it with its type and world, registers it in
        /// displayerSetDict and calls OnEnter. It returns null when the prefab is unknown or has no
        /// DisplayerBase component.
        /// </summary>
        public DisplayerBase GetDisplayer(EntityType entityType, int displayerId)
        {
            DisplayerBase displayerBase = null;
            if (this.displayerPrefabDict.TryGetValue(entityType, out var typeDict) && typeDict.TryGetValue(displayerId, out var prefab))
            {
                var displayer = Object.Instantiate(prefab);
                // Copies the prefab's name, so the instance loses the "(Clone)" suffix that Unity
                // adds.
                displayer.name = prefab.name;
                displayerBase = displayer.GetComponent<DisplayerBase>();
                if (displayerBase == null)
                {
                    Debug.LogError("Cannot find displayer component from prefab:" + prefab);
                }
                else
                {
                    // Type, original name and world are set before OnEnter runs, so the displayer
                    // can use them there.
                    displayerBase.entityType = entityType;
                    displayerBase.originName = displayer.name;
                    displayerBase.InitWorld(this.torrevanWorld);

                    if (!displayerSetDict.TryGetValue(displayerBase.entityType, out var displayerSet))
                    {
                        displayerSet = new HashSet<DisplayerBase>();
                        this.displayerSetDict.Add(displayerBase.entityType, displayerSet);
                    }
                    displayerSet.Add(displayerBase);
                }
            }
            else
            {
                Debug.LogError($"Cannot find displayer prefab of entityType:{entityType} displayerId:{displayerId}");
            }

            // Uses Unity's bool conversion, which is true only for a found, live displayer.
            if (displayerBase)
            {
                displayerBase.OnEnter();
            }
            return displayerBase;
        }

        /// <summary>
        /// Creates a path-finding object for the entity and records it, so RecycleEntityImmediately
        /// destroys it too.
        /// </summary>
        public PathFindingEntity GetPathFindingEntity(Entity entity, PathFindingEntityType pathFindingEntityType)
        {
            var pathFindingEntity = GetPathFindingEntity(pathFindingEntityType);
            if (pathFindingEntity != null)
            {
                pathFindingEntity.InitEntity(entity);
                this.entityPathFindingEntityDict.Add(entity, pathFindingEntity);
            }
            return pathFindingEntity;
        }

        /// <summary>
        /// The cast requires the prefab's DisplayerBase to be a PathFindingEntity, or it throws
        /// InvalidCastException; null passes through unchanged.
        /// </summary>
        public PathFindingEntity GetPathFindingEntity(PathFindingEntityType pathFindingEntityType)
        {
            return (PathFindingEntity)GetDisplayer(EntityType.PathFindingEntity, (int)pathFindingEntityType);
        }

        public void RecycleAllEntitiesImmediately()
        {
            // Passes false because allEntities cannot change while it is being enumerated; the set
            // is cleared afterwards instead.
            foreach (var entity in allEntities)
            {
                RecycleEntityImmediately(entity, false);
            }
            entitiesToBeRemove.Clear();
            allEntities.Clear();
            this.displayerSetDict.Clear();
        }

        /// <summary>
        /// Defers destruction to DoRecycleEntities; the set keeps an entity queued only once,
        /// however often it is passed in.
        /// </summary>
        public void RecycleEntity(Entity entity)
        {
            if (!entitiesToBeRemove.Contains(entity))
            {
                entitiesToBeRemove.Add(entity);
            }
        }

        /// <summary>
        /// Removes the view from tracking, lets it run OnRecycle, then destroys its GameObject;
        /// Unity's Destroy takes effect at the end of the frame.
        /// </summary>
        public void RecycleDisplayer(DisplayerBase displayer)
        {
            if (this.displayerSetDict.TryGetValue(displayer.entityType, out var displayerSet))
            {
                if (displayerSet.Contains(displayer))
                {
                    displayerSet.Remove(displayer);
                }
            }
            displayer.OnRecycle();
            
            Object.Destroy(displayer.gameObject);
        }

        /// <summary>
        /// Removes the mapping before recycling, so the entity no longer points at a destroyed
        /// object.
        /// </summary>
        public void RecyclePathFindingEntity(Entity entity)
        {
            if (entityPathFindingEntityDict.TryGetValue(entity, out var pathFindingEntity))
            {
                entityPathFindingEntityDict.Remove(entity);
                RecyclePathFindingEntity((PathFindingEntity)pathFindingEntity);
            }
        }

        public void RecyclePathFindingEntity(PathFindingEntity entity)
        {
            // Leaves displayerSetDict too, as RecycleDisplayer does, so no destroyed object stays
            // in it.
            if (this.displayerSetDict.TryGetValue(entity.entityType, out var displayerSet))
                displayerSet.Remove(entity);
            entity.OnRecycle();
            Object.Destroy(entity.gameObject);
        }

        /// <summary>
        /// Recycles in order: displayer, then path-finding object, then the ECS entity, removing
        /// each map entry before its object is recycled. Passing false for checkAllEntitiesSet
        /// skips the allEntities removal, for callers that are iterating that set.
        /// </summary>
        public void RecycleEntityImmediately(Entity entity, bool checkAllEntitiesSet = true)
        {
            if (this.entityDisplayerDict.TryGetValue(entity, out var displayer))
            {
                this.entityDisplayerDict.Remove(entity);
                this.RecycleDisplayer(displayer);
            }
            if (this.entityPathFindingEntityDict.TryGetValue(entity, out var pathFinder))
            {
                this.entityPathFindingEntityDict.Remove(entity);
                this.RecyclePathFindingEntity((PathFindingEntity)pathFinder);
            }
            if (checkAllEntitiesSet && allEntities.Contains(entity))
            {
                allEntities.Remove(entity);
            }
            torrevanWorld.entityManager.DestroyEntity(entity);
        }

        /// <summary>
        /// Lookup only; returns null when the entity has no displayer.
        /// </summary>
        public DisplayerBase GetDisplayer(Entity entity)
        {
            this.entityDisplayerDict.TryGetValue(entity, out var displayer);
            return displayer;
        }

        public PathFindingEntity GetPathFindingEntity(Entity entity)
        {
            this.entityPathFindingEntityDict.TryGetValue(entity, out var displayer);
            return (PathFindingEntity)displayer;
        }

        public void UpdateDisplayer(Entity entity)
        {
            var displayer = this.GetDisplayer(entity);
            // Skips entities that have no displayer attached.
            if (displayer)
            {
                displayer.UpdateDisplay();
            }
        }

        /// <summary>
        /// Runs the recycles deferred by RecycleEntity, then empties the queue.
        /// RecycleEntityImmediately never changes entitiesToBeRemove, so iterating the set here is
        /// allowed.
        /// </summary>
        public void DoRecycleEntities()
        {
            foreach (var entity in entitiesToBeRemove)
            {
                RecycleEntityImmediately(entity);
            }
            entitiesToBeRemove.Clear();
        }
    }
}
