/*
 * Buffer element that requests a worker at a row and column, with its id, level and an int2 target
 * position.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    public struct SpawnWorkerData : IBufferElementData
    {
        public int row;
        public int col;
        public int id;
        public int level;
        public int2 targetPosition;
    }
}
