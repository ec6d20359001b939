using Torrevan.Data.Enum;
using Unity.Entities;

namespace Torrevan.ECS
{
    /// <summary>
    /// Grid rectangle given by row, col, width and height.
    /// </summary>
    public struct SpawnMineFieldData : IBufferElementData
    {
        public int row;
        public int col;
        public int width;
        public int height;
        
        /// <summary>
        /// CSV 数据的 Mine ID
        /// 最后俩位表示该矿井的血量等级
        /// </summary>
        public int mineFieldId;
        
        /// <summary>
        /// 矿井区域上卡牌的自动等级
        /// </summary>
        public int mineFieldCardAutoLevel;

        /// <summary>
        /// 是否跳过出生动画
        /// </summary>
        public bool isNotPlayBornAnimation;
    }
}
