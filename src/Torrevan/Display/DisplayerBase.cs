/*
 * Base MonoBehaviour for objects that show one ECS entity. InitWorld stores the world and parents
 * the object under the planet when one exists, and InitEntity binds the entity and renames the
 * object. UpdateDisplay is the subclass refresh, called from Update each frame when
 * isUpdateDisplayEveryFrame is set. OnRecycle clears the entity and the language listener. Helpers
 * copy Translation and Rotation from the entity onto the transform, create a sticker to match the
 * grid's stick type, and set shadow reception on cached renderers.
 */
using Torrevan.ECS;
using Torrevan.UI;
using Unity.Entities;
using UnityEngine;
using Fenleno.Utils;
using Torrevan.Data.Enum;
using Fenleno.Data;
using Torrevan.Data;

namespace Torrevan.Display
{
    public class DisplayerBase : MonoBehaviour
    {
        public TorrevanWorld torrevanWorld;
        public Entity entity;
        public EntityType entityType;
        public bool isUpdateDisplayEveryFrame = false;
        public bool isNotManagedByEntityManager = false;
        [HideInInspector] public string originName;
        Renderer[] cachedRenderers;
        Transform cachedTransform;
        public Transform CachedTransform
        {
            get
            {
                // The transform is fetched on first use and cached for later calls.
                if (!cachedTransform)
                    cachedTransform = transform;
                return cachedTransform;
            }
        }

		public virtual bool IsSkipStaticBatching => false;
        private void Awake()
        {
            // Objects outside entity-manager control run OnEnter themselves when they wake.
            if (isNotManagedByEntityManager)
                OnEnter();
        }
        public virtual void SetStaticRecursively()
        {
            Tool.SetStaticRecursively(CachedTransform, true);
        }
        public virtual Renderer[] GetStaticBatchingRenderers()
        {
            // Includes renderers on inactive children; returns null when a subclass opts out of
            // static batching.
            if (!IsSkipStaticBatching)
                return GetComponentsInChildren<Renderer>(true);
            return null;
        }
        public virtual void OnEnter()
        {
            // The listener is added only when a subclass returns true from
            // IsListenToLanguageChange, and the immediate call applies the current language at
            // once.
            if (IsListenToLanguageChange)
            {
                UIMgr.Instance.eventCenter.AddListener(UIEvent.LanguageChange, OnLanguageChange);
                OnLanguageChange();
            }
        }
        public virtual void InitWorld(TorrevanWorld world)
        {
            torrevanWorld = world;
            //treeMap地块 要跟随planet
            if (world.planet)
                transform.SetParent(world.planet.transform, true);
        }
        public virtual void InitEntity(Entity entity)
        {
            this.entity = entity;
            // The name joins originName and the entity's text form with an underscore, so pooled
            // copies can be told apart.
            gameObject.name = $"{originName}_{entity}";
        }
        private void Update()
        {
            if (isUpdateDisplayEveryFrame)
                UpdateDisplay();
        }
        public virtual void UpdateDisplay()
        {
            
        }
        public virtual void SyncTransform()
        {
            Unity.Transforms.Translation translation = torrevanWorld.entityManager.GetComponentData<Unity.Transforms.Translation>(entity);
            transform.position = translation.Value;
            Unity.Transforms.Rotation rotation = torrevanWorld.entityManager.GetComponentData<Unity.Transforms.Rotation>(entity);
            transform.rotation = rotation.Value;
        }
        public virtual void SyncTranslation()
        {
            Unity.Transforms.Translation translation = torrevanWorld.entityManager.GetComponentData<Unity.Transforms.Translation>(entity);
            transform.position = translation.Value;
        }
        public virtual void SyncRotation()
        {
            Unity.Transforms.Rotation rotation = torrevanWorld.entityManager.GetComponentData<Unity.Transforms.Rotation>(entity);
            transform.rotation = rotation.Value;
        }
        public virtual void OnRecycle()
        {
            // The entity is reset to default so a recycled displayer no longer points at its old
            // entity.
            entity = default;
            if (IsListenToLanguageChange)
                UIMgr.Instance.eventCenter.RemoveListener(UIEvent.LanguageChange, OnLanguageChange);
        }
        protected Quaternion GetQuaternionByForward(Vector2 forward)
        {
            // Maps a 2D forward onto the XZ plane with Y up; for example, (1, 0) faces along +X.
            return Quaternion.LookRotation(new Vector3(forward.x, 0, forward.y), Vector3.up);
        }
        public Sticker InitSticker(ref Sticker sticker)
        {
            // Order of lookup: the passed sticker, then a Sticker on this object, then a new one
            // chosen by stick type. Other stick types leave it null, and Init is skipped.
            if (sticker == null)
                sticker = GetComponent<Sticker>();
            if (sticker == null)
            {
                switch (torrevanWorld.grid.stickType)
                {
                    case StickType.Planet:
                        sticker = gameObject.AddComponent<PlanetSticker>();
                        break;
                    case StickType.NavMesh:
                        sticker = gameObject.AddComponent<GroundSticker>();
                        break;
                }

            }
            if (sticker != null)
                sticker.Init(torrevanWorld);
            return sticker;
        }
        public virtual bool IsListenToLanguageChange => false;
        public virtual void OnLanguageChange()
        {
        }
        public bool IsWorldPlaying()
        {
            // False before InitWorld, while torrevanWorld is still null.
            return torrevanWorld?.IsPlaying ?? false;
        }
        public void SetReceiveShadows(bool receiveShadows,Renderer[] renderers = null)
        {
            if (renderers == null)
            {
                // A first call without an array gathers all child renderers, including inactive
                // ones; a first call with an array caches that array for later default calls.
                if (cachedRenderers == null)
                    cachedRenderers = gameObject.GetComponentsInChildren<Renderer>(true);
                renderers = cachedRenderers;
            }
            else if (cachedRenderers == null)
            {
                cachedRenderers = renderers;
            }
            foreach (var item in renderers)
            {
                item.receiveShadows = receiveShadows;
            }
        }
    }
}
