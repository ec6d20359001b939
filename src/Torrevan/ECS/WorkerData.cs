using Unity.Entities;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    [GenerateAuthoringComponent]
    public struct WorkerData : IComponentData
    {
        /// <summary>
        /// Worker config ID.
        /// </summary>
        public int id;
    }
}
