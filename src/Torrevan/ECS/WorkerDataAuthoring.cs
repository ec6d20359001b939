/*
 * During entity conversion, adds a WorkerData component holding the worker id entered in the
 * inspector, copied unchanged with no lookup or validation.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class WorkerDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public int id;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var workerData = new WorkerData()
            {
                id = this.id,
            };
            dstManager.AddComponentData<WorkerData>(entity, workerData);
        }
    }
}
