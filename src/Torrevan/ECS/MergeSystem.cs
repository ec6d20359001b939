/*
 * Completes merges after dragging. An entity in MergeTo gains one level. If it is a worker, it
 * also takes its new level's attack and adds the merge target's stock up to its own maximum. It
 * then returns to Idle. An entity in MergeFrom is removed from its grid cell and recycled through
 * the entity controller.
 */
using Torrevan.Data.Enum;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using Fenleno.Data;

namespace Torrevan.ECS
{
    [UpdateAfter(typeof(DragWorkerSystem))]
    public class MergeSystem : TorrevanSystem
    {
        protected override void OnUpdate()
        {
            Entities.ForEach((Entity entity, ref MergeData mergeData, ref LevelData levelData) =>
            {
                UpdateMergeState(entity, ref mergeData, ref levelData);
            }).WithoutBurst().Run();
        }

        void UpdateMergeState(
            Entity entity, 
            ref MergeData mergeData,
            ref LevelData levelData)
        {
            if (mergeData.state == MergeData.State.MergeTo)
            {
                // The level rises by exactly one per merge, whatever the target's level.
                levelData.level++;

                EntityType entityType = GetEntityType(entity);
                switch (entityType)
                {
                    case EntityType.Worker:
                        // 搬运工升级
                        {
                            // 计算等级后属性
                            AttackData attackData = GetComponent<AttackData>(entity);
                            // Attack is replaced by the configured value for the new level, not
                            // added to the target's attack.
                            attackData.attack = torrevanWorld.cfgData.GetWorkerCfgData(levelData.level).realAttack;
                            SetComponent(entity, attackData);

                            // 提升产量
                            UnloadData unloadData = GetComponent<UnloadData>(entity);
                            UnloadData targetUnloadData = GetComponent<UnloadData>(mergeData.mergeTarget);
                            // For example, stocks of 6 and 5 with a maxStock of 10 give 10, and
                            // the extra 1 is dropped.
                            unloadData.curStock = unloadData.curStock + targetUnloadData.curStock;
                            if (unloadData.curStock > unloadData.maxStock)
                            {
                                unloadData.curStock = unloadData.maxStock;
                            }
                            SetComponent(entity, unloadData);
                        }
                        break;
                    // Bomb merges change only the level.
                    case EntityType.Bomb:
                        break;
                    default:
                        break;
                }

                // The reset matters: if the state stayed MergeTo, the next update would raise the
                // level again.
                mergeData.state = MergeData.State.Idle;
                mergeData.mergeTarget = Entity.Null;

                UpdateDisplayer(entity);
            }
            else if (mergeData.state == MergeData.State.MergeFrom)
            {
                // 清空格子引用
                CellData cellData = GetCellData(entity);
                // The cell is cleared only if it still points to this entity, so a cell that
                // already holds another entity keeps it.
                if (cellData.entity == entity)
                {
                    SetCellDataEntity(cellData, Entity.Null);
                }
                torrevanWorld.entityController.RecycleEntity(entity);
            }
        }
    }
}
