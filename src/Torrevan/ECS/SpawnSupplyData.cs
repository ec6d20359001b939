/*
 * One buffer entry describing a supply to spawn: its content's entity type, id, level and count, a
 * displayer id, and a row and col paired with the isPlaceInSpecifiedCell flag.
 */
using Unity.Entities;
using UnityEngine.Scripting;
using Torrevan.Data.Enum;
using Fenleno.Data;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    public struct SpawnSupplyData : IBufferElementData
    {
        public int displayerId;
        public EntityType contentEntityType;
        public int contentEntityId;
        public int contentEntityLevel;
        public BigNumber contentCount;
        public bool isPlaceInSpecifiedCell;
        public int row;
        public int col;


        /// <summary>
        /// 是否随机生成的补给
        /// </summary>
        public bool IsRandomSupply => contentEntityType == EntityType.Null;

    }
}
