/*
 * During entity conversion, adds a LevelData component carrying the level number entered in the
 * inspector, copied unchanged and with no range check.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class LevelDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public int level;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var levelData = new LevelData()
            {
                level = this.level,
            };
            dstManager.AddComponentData<LevelData>(entity, levelData);
        }
    }
}
