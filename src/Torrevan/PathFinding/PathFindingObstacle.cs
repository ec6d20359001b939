/*
 * Pathfinding obstacle backed by a 2D box collider. SetSize enables and sizes the collider, and
 * UpdateBounds asks the world's PathFinder to refresh its graphs over the collider's bounds. On
 * recycle, that area is refreshed before the collider is disabled and the base recycle runs.
 */
using UnityEngine;

namespace Torrevan.PathFinding
{
    public class PathFindingObstacle : PathFindingEntity
    {
        public BoxCollider2D boxCollider;

        private void Awake()
        {
            // Falls back to the BoxCollider2D on the same object when none was assigned.
            if (boxCollider == null)
                boxCollider = GetComponent<BoxCollider2D>();
        }

        public override void SetSize(float width, float height)
        {
            boxCollider.enabled = true;
            boxCollider.size = new Vector2(width, height);
        }

        public override void OnRecycle()
        {
            UpdateBounds();
            boxCollider.enabled = false;
            base.OnRecycle();
        }

        public override void UpdateBounds()
        {
            Bounds bounds = boxCollider.bounds;
            torrevanWorld.pathFinder.UpdateGraphs(bounds);
        }
    }
}
