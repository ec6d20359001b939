/*
 * Buffer element that describes one gold animation: its entity, delay, item id, BigNumber count,
 * percentage and a flag for showing the number.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct GoldAnimData : IBufferElementData
    {
        public float goldCountPercentage;
        public float delay;
        public Entity entity;
        public int itemID;
        public Fenleno.Data.BigNumber count;
        public bool isShowNum;
    }
}
