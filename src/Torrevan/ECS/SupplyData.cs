using Unity.Entities;
using UnityEngine.Scripting;
using Unity.Mathematics;
using Torrevan.Data.Enum;
using Fenleno.Data;

namespace Torrevan.ECS
{
    public struct SupplyData : IComponentData
    {
        /// <summary>
        /// Progresses Born, Idle, TryOpen, Opening, with timing from bornDuration and openDuration.
        /// </summary>
        public State state;
        /// <summary>
        /// 出生动画时长
        /// </summary>
        public float bornDuration;
        /// <summary>
        /// 打开动画时长
        /// </summary>
        public float openDuration;

        /// <summary>
        /// 补给展示器ID，用于存储不可预判类型的补给，仅当EntityId为null时有效
        /// </summary>
        public int displayerId;

        /// <summary>
        /// 生成内容实体类型
        /// </summary>
        public EntityType contentEntityType;

        /// <summary>
        /// 生成内容实体Id
        /// </summary>
        public int contentEntityId;

        /// <summary>
        /// 生成内容实体等级
        /// </summary>
        public int contentEntityLevel;

        /// <summary>
        ///     生成实体的数量
        /// </summary>
        public BigNumber contentCount;

        /// <summary>
        ///     是否随机生成的补给
        /// </summary>
        public bool IsRandomSupply => contentEntityType == EntityType.Null;

        public enum State
        {
            Born,
            Idle,
            TryOpen,
            Opening
        }
    }
}
