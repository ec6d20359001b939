/*
 * Copies the enabled flag, duration and elapsed time from the inspector into a TimerData component
 * during conversion.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class TimerDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        /// <summary>
        /// This field hides the inherited Behaviour.enabled property, so this.enabled in Convert
        /// reads the inspector value, not whether the component is active.
        /// </summary>
        public bool enabled;
        public float duration;
        public float elapsed;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var timerData = new TimerData()
            {
                enabled = this.enabled,
                duration = this.duration,
                elapsed = this.elapsed
            };
            dstManager.AddComponentData<TimerData>(entity, timerData);
        }
    }
}
