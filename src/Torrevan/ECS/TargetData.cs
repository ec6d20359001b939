/*
 * Holds an entity's manual target and mining target; Reset sets both to Entity.Null.
 */
using Unity.Entities;
using UnityEngine.Scripting;

namespace Torrevan.ECS
{
    public struct TargetData : IComponentData
    {
        public Entity manualTarget;
        public Entity mineTarget;

        /// <summary>
        ///     有值的地方，要检查该值是否有效，若无效则需要清空
        /// </summary>
        public void Reset()
        {
            manualTarget = Entity.Null;
            mineTarget = Entity.Null;
        }
    }
}
