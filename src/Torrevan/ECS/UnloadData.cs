using UnityEngine;

using Unity.Entities;
using UnityEngine.Scripting;
using Unity.Mathematics;

using Fenleno.Data;

namespace Torrevan.ECS
{
    /// <summary>
    /// 挖矿系统状态机
    /// </summary>
    public struct UnloadData : IComponentData
    {
        /// <summary>
        /// targetState holds a pending state, and IsNotInMiningCell is derived from state.
        /// </summary>
        public State state;
        public State targetState;
        /// <summary>
        /// 当前库存
        /// </summary>
        public BigNumber curStock;

        /// <summary>
        /// 库存上限
        /// </summary>
        public BigNumber maxStock;

        /// <summary>
        /// 每秒增加库存数
        /// </summary>
        public BigNumber stockSpeed;

        /// <summary>
        /// 在卸货口停留的时间
        /// </summary>
        public float unloadElapsed;

        /// <summary>
        /// 在卸货口停留的时长
        /// </summary>
        public float unloadDuration;

        /// <summary>
        /// 工人在格子之间的移动速度
        /// </summary>
        public float moveSpeed;

        /// <summary>
        /// 目标卸货点
        /// </summary>
        public Entity targetUnloadPoint;

        /// <summary>
        /// 插值开始的格子坐标，参考格子单位坐标系，如[col, row]，如X有小数，则iso坐标系为X，row坐标系为row+(x-col)
        /// </summary>
        public float2 lastGridPos;

        /// <summary>
        /// 工人在格子坐标系中的插值暂存坐标，参考格子单位坐标系，如[col, row]，如X有小数，则iso坐标系为X，row坐标系为row+(x-col)
        /// </summary>
        public float2 curGridPos;

        /// <summary>
        /// 目标的格子路径
        /// </summary>
        public float2 targetGridPos;

        /// <summary>
        /// BigNumber comparison; a maxStock of 0 counts as already full.
        /// </summary>
        public bool IsStockFull => curStock >= maxStock;

        /// <summary>
        /// True while the worker is away from its mining cell on the unload trip.
        /// </summary>
        public bool IsNotInMiningCell =>
            state == State.MoveToUnloadPoint || state == State.Unloading || state == State.MoveBack;

        public enum State
        {
            Idle, Loading, WaitForUnload, MoveToUnloadPoint, Unloading, MoveBack
        }
    }
}
