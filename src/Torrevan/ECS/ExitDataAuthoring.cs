/*
 * During conversion, copies the exit's initial state, launch duration and all-mine-wells-unlocked
 * flag from the inspector into an ExitData component on the converted entity. Nothing is
 * validated.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;
    using Fenleno.Data;

    [DisallowMultipleComponent]
    internal class ExitDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public ExitData.State state;
        public float launchDuration;
        public bool isAllMineWellsUnlocked;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new ExitData()
            {
                state = this.state,
                launchDuration = this.launchDuration,
                isAllMineWellsUnlocked = this.isAllMineWellsUnlocked,
            };
            dstManager.AddComponentData<ExitData>(entity, data);
        }
    }
}
