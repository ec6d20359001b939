/*
 * Base for components that pin an object to a surface and keep a 2D stick position for it;
 * subclasses define the mapping between world space and that position. Awake refreshes position
 * once from the transform, and Init supplies the world later. cell starts at row and column -1.
 */
using Torrevan.ECS;
using UnityEngine;

namespace Torrevan.Display
{
    public abstract class Sticker : MonoBehaviour
    {
        /// <summary>
        /// Extra distance added by subclasses; PlanetSticker adds it to the planet radius.
        /// </summary>
        [HideInInspector] public float offset;
        [HideInInspector] public Vector2 position;

        [HideInInspector] public Cell cell = new Cell { col = -1, row = -1 };

        public abstract void Init(TorrevanWorld world);

        public abstract Vector3 GetStickPosition(Vector3 worldPos);

        public abstract void UpdatePosition();

        public abstract Vector2 GetPosition();

        public abstract void SetPosition(Vector2 position);

        public abstract void Stick(Vector3 worldPos);

        public abstract void SetRotation(Vector2 forward);

        private void Awake()
        {
            UpdatePosition();
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(transform.position, 0.5f);
        }
    }
}
