/*
 * Exit component: a state ranging from NotReady (zero) to Gone, a launch duration and a flag
 * saying whether all mine wells are unlocked.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct ExitData : IComponentData
    {
        public enum State
        {
            NotReady=0,
            Ready,
            StartLaunch,
            Launching,
            Gone,
        }
        public State state;
        public float launchDuration;
        public bool isAllMineWellsUnlocked;
    }
}
