/*
 * One buff type's accumulated value in a buffer; Clear zeroes it and marks it dirty.
 */
using Fenleno.Data;
using Unity.Entities;
using Torrevan.Data.Enum;
using UnityEngine.Scripting;

namespace  Torrevan.ECS
{
    public struct BuffEffectData : IBufferElementData
    {
        public BuffType buffType;
        public BigNumber value;
        public bool isDirty;

        public void Clear()
        {
            value = 0;
            isDirty = true;
        }
    }
}
