/*
 * Places a path-finding display object in local coordinates under the world's path finder
 * transform. Vector overloads feed the two-float SetPosition and SetSize methods, and bounds
 * refreshes can be deferred.
 */
using Torrevan.ECS;
using Torrevan.Display;
using Unity.Mathematics;
using UnityEngine;

namespace Torrevan.PathFinding
{
    public partial class PathFindingEntity : DisplayerBase
    {
        public override void InitWorld(TorrevanWorld world)
        {
            torrevanWorld = world;
            // Reparenting makes every later localPosition relative to the path finder's transform.
            this.CachedTransform.parent = torrevanWorld.pathFinder.CachedTransform;
        }

        public virtual void SetPosition(float x, float y)
        {
            // Z is pinned to 0.
            CachedTransform.localPosition = new Vector3(x, y, 0);
        }

        public void SetPosition(Vector2 cellPos)
        {
            SetPosition(cellPos.x, cellPos.y);
        }

        public void SetPosition(float2 cellPos)
        {
            SetPosition(cellPos.x, cellPos.y);
        }

        public virtual Vector2 GetPosition()
        {
            // The implicit conversion to Vector2 drops z.
            return CachedTransform.localPosition;
        }

        public void SetSize(float2 size)
        {
            SetSize(size.x, size.y);
        }

        public void SetSize(Vector2 size)
        {
            SetSize(size.x, size.y);
        }

        public virtual void UpdateBounds()
        { }

        public void DelayUpdateBounds(float delay)
        {
            // Unity's Invoke calls the method by name after delay seconds.
            Invoke(nameof(UpdateBounds), delay);
        }
    }
}
