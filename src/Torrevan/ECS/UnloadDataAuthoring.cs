/*
 * During conversion, builds an UnloadData component from the inspector values: the current and
 * target states, BigNumber stock values, unload timing, move speed and three float2 grid
 * positions. It also resolves the targetUnloadPoint GameObject to its converted entity.
 * DeclareReferencedPrefabs lists that GameObject so the conversion system converts it and the
 * lookup can find it.
 */
namespace Torrevan.ECS
{
    using System.Collections.Generic;
    using Unity.Entities;
    using Unity.Entities.Hybrid.Internal;
    using UnityEngine;
    using Unity.Mathematics;
    using Fenleno.Data;

    [DisallowMultipleComponent]
    internal class UnloadDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        public UnloadData.State state;
        public UnloadData.State targetState;

        /// <summary>
        /// Stock values are copied as given; curStock is not clamped to maxStock here.
        /// </summary>
        public BigNumber curStock;
        public BigNumber maxStock;
        public BigNumber stockSpeed;

        public float unloadElapsed;
        public float unloadDuration;

        public float moveSpeed;

        public GameObject targetUnloadPoint;

        /// <summary>
        /// The last, current and target grid positions are copied separately; none is derived from
        /// the others or from the GameObject's transform.
        /// </summary>
        public float2 lastGridPos;
        public float2 curGridPos;
        public float2 targetGridPos;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new UnloadData()
            {
                state = this.state,
                targetState = this.targetState,

                curStock = this.curStock,
                maxStock = this.maxStock,
                stockSpeed = this.stockSpeed,

                unloadElapsed = this.unloadElapsed,
                unloadDuration = this.unloadDuration,

                moveSpeed = this.moveSpeed,

                targetUnloadPoint = conversionSystem.GetPrimaryEntity(targetUnloadPoint),

                lastGridPos = this.lastGridPos,
                curGridPos = this.curGridPos,
                targetGridPos = this.targetGridPos,
            };
            dstManager.AddComponentData<UnloadData>(entity, data);
        }

        public void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs)
        {
            GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, targetUnloadPoint);
        }
    }
}
