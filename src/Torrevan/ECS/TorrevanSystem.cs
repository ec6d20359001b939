/*
 * Abstract system base whose helpers let subclasses and outside callers use the world's
 * singletons: grid cells, bag pockets, buff effects and stage config. The grid helpers look up the
 * GridData singleton and the CellData buffer on the entity GridData points to, then hand the work
 * to GridData methods. An entity's own footprint is stored on that entity as a CellPosData plus
 * its own CellData buffer. Bag calls go to BagData, buff calls to BuffSystem and display updates
 * to the world's entityController. torrevanWorld is taken from TorrevanWorld.ActiveWorld at
 * creation, so the active world must be set before these systems are created.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Unity.Collections;

namespace Torrevan.ECS
{
    /// <summary>
    /// Base system bound to TorrevanWorld.ActiveWorld. It wraps the grid, bag, buff and stage
    /// singletons so callers outside a system can use them.
    /// </summary>
    public abstract class TorrevanSystem : SystemBase
    {
        #region TorrevanWorld

        /// <summary>
        /// Set in OnCreate. UpdateDisplayer and GetCurStageInfoCfgData read it.
        /// </summary>
        protected TorrevanWorld torrevanWorld;

        protected override void OnCreate()
        {
            base.OnCreate();
            // Only fills the field when it is unset, so a value assigned before OnCreate is kept.
            if (torrevanWorld == null)
            {
                torrevanWorld = TorrevanWorld.ActiveWorld;
            }
        }

        /// <summary>
        /// Called from outside a system.
        /// System internal use to call base method in the system's container
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="comp"></param>
        /// <typeparam name="T"></typeparam>
        public void SetComponentPublic<T>(Entity entity, T comp) where T : struct, IComponentData
        {
            base.SetComponent(entity, comp);
        }

        #endregion

        #region Entity Component

        /// <summary>
        /// The buffer is added first because SetCellDatas reads it with GetBuffer. The entity must
        /// already carry CellPosData, since SetCellDatas sets that component and does not add it.
        /// </summary>
        public void AddCellDatas(Entity entity, int row, int col, int width, int height, bool placeEntityIntoCell)
        {
            base.EntityManager.AddBuffer<CellData>(entity);
            SetCellDatas(entity, row, col, width, height, placeEntityIntoCell);
        }

        /// <summary>
        /// Records the footprint anchor and size, then rebuilds the entity's cell list. row is the
        /// top edge and cells run downward; col is the left edge and cells run right. Example: row
        /// 5, col 2, width 2, height 3 gives (5,2), (4,2), (3,2), (5,3), (4,3), (3,3).
        /// </summary>
        public void SetCellDatas(Entity entity, int row, int col, int width, int height, bool placeEntityIntoCell)
        {
            base.SetComponent(entity, new CellPosData()
                {
                    row = row,
                    col = col,
                    width = width,
                    height = height
                }
            );

            DynamicBuffer<CellData> buffer = base.GetBuffer<CellData>(entity);
            // Drops the previous footprint so that a moved entity does not keep its old cells.
            if (buffer.Length > 0)
            {
                buffer.Clear();
            }

            for (int outCol = col; outCol < col + width; outCol++)
            {
                for (int outRow = row; outRow > row - height; outRow--)
                {
                    buffer.Add(new CellData()
                    {
                        row = outRow,
                        col = outCol
                    });
                }
            }

            // Writes the entity into the grid's cells only when asked. The grid cells of any
            // earlier footprint are not touched here.
            if (placeEntityIntoCell)
            {
                SetCellDatasEntity(entity, row, col, width, height);
            }
        }

        public void SetCellDatasEntity(Entity entity, CellPosData cellPosData)
        {
            SetCellDatasEntity(entity, cellPosData.row, cellPosData.col, cellPosData.width, cellPosData.height);
        }

        /// <summary>
        /// Walks the same rectangle as SetCellDatas (columns rightward, rows downward from row) and
        /// stores the entity in each grid cell through GridData.
        /// </summary>
        public void SetCellDatasEntity(Entity entity, int row, int col, int width, int height)
        {
            GetGridDataKit(out var gridData, out var buffer);

            for (int outCol = col; outCol < col + width; outCol++)
            {
                for (int outRow = row; outRow > row - height; outRow--)
                {
                    gridData.SetCellDataEntity(buffer, outRow, outCol, entity);
                }
            }
        }

        public void AddCellData(Entity entity, CellData cellData, bool placeEntityIntoCell)
        {
            AddCellDatas(entity, cellData.row, cellData.col, 1, 1, placeEntityIntoCell);
        }

        public void SetCellData(Entity entity, CellData cellData, bool placeEntityIntoCell)
        {
            SetCellDatas(entity, cellData.row, cellData.col, 1, 1, placeEntityIntoCell);
        }

        /// <summary>
        /// The int2 holds (col, row): x is the column and y the row, the same as in
        /// GetCellData(int2).
        /// </summary>
        public void SetCellDataEntity(int2 cellPos, Entity entity)
        {
            SetCellDataEntity(cellPos.y, cellPos.x, entity);
        }

        public void SetCellDataEntity(CellData cellData, Entity entity)
        {
            SetCellDataEntity(cellData.row, cellData.col, entity);
        }

        public void SetCellDataEntity(int row, int col, Entity entity)
        {
            GridData gridData;
            DynamicBuffer<CellData> buffer;
            GetGridDataKit(out gridData, out buffer);

            gridData.SetCellDataEntity(buffer, row, col, entity);
        }


        /// <summary>
        /// v ^ row +1          row/height:[rowMax, rowMin]  rowMax height Top
        /// | 
        /// --->col +1           col/width:[colMin, ColMax]   colMin width Left
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public CellData GetCellData(int2 cellPos)
        {
            return GetCellData(cellPos.y, cellPos.x);
        }

        public CellData GetCellData(int row, int col)
        {
            GridData gridData;
            DynamicBuffer<CellData> buffer;
            GetGridDataKit(out gridData, out buffer);

            return gridData.GetCellData(buffer, row, col);
        }

        public CellData GetCellData(Entity cellElementEntity)
        {
            GridData gridData;
            DynamicBuffer<CellData> buffer;
            GetGridDataKit(out gridData, out buffer);

            return gridData.GetCellData(buffer, cellElementEntity);
        }

        /// <summary>
        /// Scans every grid cell and keeps the empty one with the smallest squared distance to
        /// position. Squared distance keeps the ordering without a sqrt. Ties keep the earlier
        /// buffer entry because of the strict &lt;. If no cell is empty, the sentinel with row and
        /// col -1 is returned.
        /// </summary>
        public CellData GetNearestEmptyCellData(float2 position)
        {
            DynamicBuffer<CellData> buffer;
            GridData gridData;
            GetGridDataKit(out gridData, out buffer);

            float dis = float.MaxValue;
            CellData cellData = new CellData()
            {
                row = -1,
                col = -1
            };

            for (int i = 0; i < buffer.Length; i++)
            {
                CellData eachCellData = buffer[i];
                if (eachCellData.IsEmpty())
                {
                    float distanceSquared = math.distancesq((float2)eachCellData.Position, position);
                    if (distanceSquared < dis)
                    {
                        dis = distanceSquared;
                        cellData = eachCellData;
                    }
                }
            }

            return cellData;
        }

        /// <summary>
        /// Same linear scan, but a cell qualifies only if its row is at most rowTopLimit and its
        /// occupant's EntityType is in includeEntityTypes. Unoccupied cells report EntityType.Null,
        /// so they match only when Null is listed. An empty type array always yields the -1
        /// sentinel.
        /// </summary>
        public CellData GetNearestCellData(float2 position, NativeArray<Data.Enum.EntityType> includeEntityTypes, int rowTopLimit)
        {
            DynamicBuffer<CellData> buffer;
            GridData gridData;
            GetGridDataKit(out gridData, out buffer);

            float dis = float.MaxValue;
            CellData cellData = new CellData()
            {
                row = -1,
                col = -1
            };

            for (int i = 0; i < buffer.Length; i++)
            {
                CellData eachCellData = buffer[i];
                if (eachCellData.row <= rowTopLimit)
                {
                    Data.Enum.EntityType entityType = GetEntityType(eachCellData.entity);
                    bool foundIt = false;
                    foreach (Data.Enum.EntityType includeEntityType in includeEntityTypes)
                    {
                        if (includeEntityType == entityType)
                        {
                            foundIt = true;
                            break;
                        }
                    }

                    if (foundIt)
                    {
                        float distanceSquared = math.distancesq((float2)eachCellData.Position, position);
                        if (distanceSquared < dis)
                        {
                            dis = distanceSquared;
                            cellData = eachCellData;
                        }
                    }
                }
            }

            return cellData;
        }

        /// <summary>
        /// The cell buffer lives on the entity referenced by GridData.entity, which is looked up
        /// through the singleton rather than assumed.
        /// </summary>
        private void GetGridDataKit(out GridData gridData, out DynamicBuffer<CellData> buffer)
        {
            gridData = GetSingleton<GridData>();
            buffer = base.GetBuffer<CellData>(gridData.entity);
        }

        public PocketData GetPocketData(Data.Enum.ItemType itemType)
        {
            // Pocket entries are read from the buffer on bagData.pocketBufferEntity and searched
            // by BagData for the item type.
            GetBagDataKit(out BagData bagData, out DynamicBuffer<PocketData> buffer);
            return bagData.GetPocketData(buffer, itemType);
        }

        public Data.Enum.BagItemData AddBagItemData(Data.Enum.BagItemData bagItemData)
        {
            BagData bagData = GetSingleton<BagData>();
            return bagData.AddBagItemData(this, bagItemData);
        }

        public void AddBagItemData(string bagItemDataString)
        {
            BagData bagData = GetSingleton<BagData>();
            bagData.AddBagItemData(this, bagItemDataString);
        }

        public void RemoveBagItemData(Data.Enum.BagItemData bagItemData)
        {
            BagData bagData = GetSingleton<BagData>();
            bagData.RemoveBagItemData(this, bagItemData);
        }

        public void RemoveBagItemData(string bagItemDataString)
        {
            BagData bagData = GetSingleton<BagData>();
            // Unlike the other bag helpers, this overload gives BagData the EntityManager instead
            // of the system.
            bagData.RemoveBagItemData(EntityManager, bagItemDataString);
        }

        public void GetBagItemData(Data.Enum.BagItemData bagItemData)
        {
            BagData bagData = GetSingleton<BagData>();
            bagData.GetBagItemData(this, bagItemData);
        }

        public void GetBagItemData(Data.Enum.ItemType itemType, int itemId, int rarity = -1)
        {
            BagData bagData = GetSingleton<BagData>();
            bagData.GetBagItemData(this, itemType, itemId, rarity);
        }

        private void GetBagDataKit(out BagData bagData, out DynamicBuffer<PocketData> buffer)
        {
            bagData = GetSingleton<BagData>();
            buffer = base.GetBuffer<PocketData>(bagData.pocketBufferEntity);
        }

        /// <summary>
        /// Returns EntityType.Null for Entity.Null or for an entity without EntityTypeData, so the
        /// scans above can pass entities from unoccupied cells.
        /// </summary>
        public Data.Enum.EntityType GetEntityType(Entity entity)
        {
            if (entity != Entity.Null && HasComponent<EntityTypeData>(entity))
            {
                return GetComponent<EntityTypeData>(entity).entityType;
            }

            return Data.Enum.EntityType.Null;
        }

        #endregion

        #region Entity

        public void UpdateDisplayer(Entity entity)
        {
            torrevanWorld.entityController.UpdateDisplayer(entity);
        }

        #endregion

        #region Singleton

        public void SetSingletonComponent<T>(T comp) where T : struct, IComponentData
        {
            // Finds the one entity holding T and overwrites its T component.
            base.SetComponent<T>(base.GetSingletonEntity<T>(), comp);
        }

        #endregion

        #region DOTS Entity System

        public void AppendOpenChestData(int chestId)
        {
            // GetExistingSystem does not create systems, so OpenChestSystem must already exist in
            // this system's World.
            World.GetExistingSystem<OpenChestSystem>().AppendOpenChestData(chestId);
        }

        public Data.Config.StageInfoCfgData GetCurStageInfoCfgData()
        {
            StageData stageData = GetSingleton<StageData>();
            // Config is looked up by the world's theme plus the id currently stored in the
            // StageData singleton.
            return torrevanWorld.cfgData.GetStageInfoCfgData(torrevanWorld.themeType, stageData.id);
        }

        public void AddBuffs(int[][] buffIdAndLevelArray)
        {
            // Like AddBuff, this needs BuffSystem to already exist in this World.
            World.GetExistingSystem<BuffSystem>().AddBuffs(buffIdAndLevelArray);
        }

        public Data.Enum.BagItemData AddBuff(int buffId, int level)
        {
            return World.GetExistingSystem<BuffSystem>().AddBuff(buffId, level);
        }

        public BuffEffectData GetBuffEffectData(Data.Enum.BuffType buffType)
        {
            var singletonEntity = GetSingletonEntity<SingletonTag>();
            DynamicBuffer<BuffEffectData> buffer = base.GetBuffer<BuffEffectData>(singletonEntity);
            // The buffer is indexed by the BuffType's integer value. It must therefore hold at
            // least (int)buffType + 1 entries, or the indexer throws.
            return buffer[(int) buffType];
        }

#endregion
    }
}
