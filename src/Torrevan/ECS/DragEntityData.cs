using Unity.Entities;
using UnityEngine.Scripting;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    /// <summary>
    /// 记录拖动实体的数据，只有一份
    /// </summary>
    public struct DragEntityData : IComponentData
    {
        /// <summary>
        /// 拖动状态
        /// </summary>
        public State state;

        /// <summary>
        /// 正在拖动的实体
        /// </summary>
        public Entity draggingEntity;

        /// <summary>
        /// 拖动中的目标实体
        /// </summary>
        public Entity hoverEntity;

        /// <summary>
        /// 拖动时鼠标所在坐标，代入cellPosition可计算格子位置
        /// </summary>
        public float2 pickUpPos;

        /// <summary>
        /// 格子中计算出的拖动实体的正下方Cell位置
        /// </summary>
        public int2 draggingEntityOccupyCellPos;

        /// <summary>
        /// 经过校正镶嵌的最终拖动位置
        /// </summary>
        public float2 hoverPos;

        /// <summary>
        /// 校正后的格子位置
        /// </summary>
        public int2 hoverCellPos;

        /// <summary>
        /// 最终释放后的位置
        /// </summary>
        public int2 droppableCellPos;

        /// <summary>
        /// Clears the drag back to Idle.
        /// </summary>
        public void Reset()
        {
            state = State.Idle;
            draggingEntity = Entity.Null;
            hoverEntity = Entity.Null;
            draggingEntityOccupyCellPos = int2.zero;
            hoverPos = float2.zero;
            hoverCellPos = int2.zero;
        }

        public enum State
        {
            Idle,
            PickUp,
            Dragging,
            Dropping // 拖动结束倾向于镶嵌，但实际执行，交给具体System判断
        }
    }
}
