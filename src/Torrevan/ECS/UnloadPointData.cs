/*
 * An unload point counts as busy while unloadingEntity is not Entity.Null.
 */
using Unity.Entities;
using UnityEngine.Scripting;

namespace Torrevan.ECS
{
    public struct UnloadPointData : IComponentData
    {
        public Entity unloadingEntity;
        public bool IsBusy => unloadingEntity != Entity.Null;
    }
}
