/*
 * Component that holds a worker's integer id.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    public struct WorkerData : IComponentData
    {
        public int id;
    }
}
