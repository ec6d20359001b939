/*
 * An entity's merge state and merge target; IsUnloadStateChangeable is true only while the merge
 * state is Idle.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine.Scripting;

namespace Torrevan.ECS
{
    public struct MergeData : IComponentData
    {
        public State state;

        public Entity mergeTarget;

        public bool IsUnloadStateChangeable => state == State.Idle;

        public enum State
        {
            Idle,
            Drag,
            Wait,
            MergeFrom,
            MergeTo
        }
    }
}
