/*
 * Once stage initialisation finishes, combines the renderers of static scenery displayers into
 * static batches rooted at the planet GameObject. OnUpdate does nothing; all the work happens in
 * the listener callback. For each listed entity type that has a displayer set, every displayer is
 * first marked static recursively. Its batching renderers are then collected for a single
 * StaticBatchingUtility.Combine call.
 */
using Torrevan.Data.Enum;
using Torrevan.ECS;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Torrevan.Display
{
    public class OptimizeSystem : TorrevanSystem, IStageInitStateListener
    {
        /// <summary>
        /// The entity types whose displayers are treated as static scenery and batched together.
        /// </summary>
        readonly EntityType[] staticBatchingEntityTypes = new EntityType[]
            {
                    EntityType.Obstacle,
                    EntityType.Mine,
                    EntityType.Cell,
                    EntityType.MineWells,
                    EntityType.CheckPoint,
                    EntityType.Exit /* 包括门口的地面线 */
            };

        protected override void OnUpdate()
        {
        }

        void Init()
        {
            List<GameObject> batchList = new List<GameObject>();
            for (int i = 0; i < staticBatchingEntityTypes.Length; i++)
            {
                // Entity types with no entry in displayerSetDict are skipped.
                if (torrevanWorld.entityController.displayerSetDict.TryGetValue(staticBatchingEntityTypes[i], out var displayerSet))
                {
                    foreach (var displayer in displayerSet)
                    {
                        displayer.SetStaticRecursively();
                        var renderers = displayer.GetStaticBatchingRenderers();
                        // Displayers that return null or an empty renderer array add nothing to
                        // the batch, although they are still marked static.
                        if (renderers != null && renderers.Length > 0)
                        {
                            foreach (var renderer in renderers)
                            {
                                batchList.Add(renderer.gameObject);
                            }
                        }
                    }
                }
            }
            // In Unity, statically batched objects must not move afterwards, and the combined
            // meshes are built relative to planetGameObject.
            StaticBatchingUtility.Combine(batchList.ToArray(), torrevanWorld.planetGameObject);
        }

        public void OnInitStageDidFinish()
        {
            Init();
        }
    }
}
