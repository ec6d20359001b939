// Stand-in for Unity.Entities (Unity Entities 0.x package): GameObject-to-entity conversion of authoring
// components (IConvertGameObjectToEntity, IDeclareReferencedPrefabs) into prefab entities.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Entities
{
    public interface IConvertGameObjectToEntity
    {
        void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem);
    }

    public interface IDeclareReferencedPrefabs
    {
        void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs);
    }

    /// <summary>Blob asset cache of the conversion; no blob assets are made here.</summary>
    public class BlobAssetStore : IDisposable
    {
        public void Dispose() { }
    }

    public class GameObjectConversionSettings
    {
        public World DestinationWorld;
        public BlobAssetStore BlobAssetStore;

        public static GameObjectConversionSettings FromWorld(World destinationWorld, BlobAssetStore blobAssetStore)
        {
            return new GameObjectConversionSettings { DestinationWorld = destinationWorld, BlobAssetStore = blobAssetStore };
        }
    }

    /// <summary>Maps each GameObject taking part in a conversion to its entity.</summary>
    public class GameObjectConversionSystem
    {
        internal readonly Dictionary<GameObject, Entity> PrimaryEntities = new Dictionary<GameObject, Entity>();

        internal GameObjectConversionSystem() { }

        /// <summary>The entity of the GameObject (or of a component's GameObject); Entity.Null for null or one not converted.</summary>
        public Entity GetPrimaryEntity(UnityEngine.Object uobject)
        {
            if (uobject == null) return Entity.Null;
            var go = uobject as GameObject;
            if (go == null && uobject is Component component) go = component.gameObject;
            if (go != null && PrimaryEntities.TryGetValue(go, out var entity)) return entity;
            Debug.LogWarning($"GetPrimaryEntity({uobject.name}) is not part of the conversion.");
            return Entity.Null;
        }
    }

    public static class GameObjectConversionUtility
    {
        /// <summary>
        /// Converts the hierarchy under root, and the hierarchies of every prefab its components declare, into
        /// prefab entities of the destination world: one entity per GameObject, then Convert of every
        /// IConvertGameObjectToEntity component. Each prefab root gets the Prefab tag on all its entities and a
        /// LinkedEntityGroup listing them. Returns root's entity.
        /// </summary>
        public static Entity ConvertGameObjectHierarchy(GameObject root, GameObjectConversionSettings settings)
        {
            var manager = settings.DestinationWorld.EntityManager;
            var system = new GameObjectConversionSystem();
            var order = new List<GameObject>();
            var prefabs = new List<(Entity root, List<GameObject> hierarchy)>();
            var pending = new Queue<GameObject>();
            pending.Enqueue(root);

            while (pending.Count > 0)
            {
                var prefab = pending.Dequeue();
                if (system.PrimaryEntities.ContainsKey(prefab)) continue;
                var hierarchy = new List<GameObject>();
                CollectHierarchy(prefab, hierarchy);
                foreach (var go in hierarchy)
                {
                    if (system.PrimaryEntities.ContainsKey(go)) continue;
                    var entity = manager.CreateEntity();
                    manager.SetName(entity, go.name);
                    system.PrimaryEntities.Add(go, entity);
                    order.Add(go);
                }
                prefabs.Add((system.PrimaryEntities[prefab], hierarchy));
                foreach (var go in hierarchy)
                {
                    foreach (var component in go.GetComponents<Component>())
                    {
                        if (!(component is IDeclareReferencedPrefabs declare)) continue;
                        var referenced = new List<GameObject>();
                        declare.DeclareReferencedPrefabs(referenced);
                        foreach (var other in referenced)
                            if (other != null && !system.PrimaryEntities.ContainsKey(other)) pending.Enqueue(other);
                    }
                }
            }

            foreach (var go in order)
                foreach (var component in go.GetComponents<Component>())
                    if (component is IConvertGameObjectToEntity convert)
                        convert.Convert(system.PrimaryEntities[go], manager, system);

            foreach (var (prefabEntity, hierarchy) in prefabs)
            {
                var group = manager.AddBuffer<LinkedEntityGroup>(prefabEntity);
                foreach (var go in hierarchy)
                {
                    var entity = system.PrimaryEntities[go];
                    group.Add(new LinkedEntityGroup { Value = entity });
                    manager.AddComponentData(entity, new Prefab());
                }
            }
            return system.PrimaryEntities[root];
        }

        private static void CollectHierarchy(GameObject go, List<GameObject> result)
        {
            result.Add(go);
            var transform = go.transform;
            for (int i = 0; i < transform.childCount; i++) CollectHierarchy(transform.GetChild(i).gameObject, result);
        }
    }
}

namespace Unity.Entities.Hybrid.Internal
{
    public static class GeneratedAuthoringComponentImplementation
    {
        /// <summary>Declares gameObject as a referenced prefab when it is not null.</summary>
        public static void AddReferencedPrefab(List<GameObject> referencedPrefabs, GameObject gameObject)
        {
            if (gameObject != null && !referencedPrefabs.Contains(gameObject)) referencedPrefabs.Add(gameObject);
        }
    }
}
