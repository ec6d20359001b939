/*
 * Stage-pass component: a state of NotReady, Ready or Passed, plus a flag about affecting the grid
 * scope.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct PassStageData : IComponentData
    {
        public enum State
        {
            NotReady = 0,
            Ready,
            Passed,
        }
        public State state;

        public bool isNotAffectGridScope;
    }
}
