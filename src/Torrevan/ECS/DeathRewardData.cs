/*
 * Component that holds a single chest id.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct DeathRewardData : IComponentData
    {
        public int chestId;
    }
}
