/*
 * Adapts an AIPath agent, its destination setter and an optional RVO controller to the entity
 * interface. Position changes teleport the agent, size becomes its radius, and a target is either
 * another entity's transform that the setter follows or a fixed point with z set to 0. Recycling
 * disables both the agent and the RVO controller.
 */
using Pathfinding;
using Unity.Mathematics;
using UnityEngine;

namespace Torrevan.PathFinding
{
    public class PathFindingAI : PathFindingEntity
    {
        public AIPath aiPath;
        public AIDestinationSetter destSetter;
        public Pathfinding.RVO.RVOController rvoController;
        public bool ReachedDestination => aiPath.reachedDestination;

        public void SetEnabled(bool enabled)
        {
            aiPath.enabled = enabled;
            // The RVO controller is optional, so it is only toggled when one is assigned.
            if (rvoController)
            {
                rvoController.enabled = enabled;
            }
        }

        public bool IsEnabled => aiPath.enabled;

        public override void SetPosition(float x, float y)
        {
            base.SetPosition(x, y);
            // The base entity and the agent are both moved, so the agent does not walk from its
            // old place to the new one.
            aiPath.Teleport(new Vector3(x, y, 0));
        }

        public override void SetSize(float width, float height)
        {
            // Only the width is used, as a diameter: a width of 1 gives a radius of 0.5, and the
            // height is ignored.
            aiPath.radius = width / 2;
        }

        public void SetTarget(PathFindingEntity targetEntity)
        {
            // The setter follows the entity's transform, so the destination keeps moving with that
            // entity.
            destSetter.target = targetEntity.CachedTransform;
        }
        
        public void SetTarget(Vector3 target)
        {
            // A point replaces any followed target, which would overwrite it every frame.
            destSetter.target = null;
            aiPath.destination = target;
        }
        
        public void SetTarget(float2 target)
        {
            // Same as the Vector3 overload, with the 2D point placed at z = 0.
            destSetter.target = null;
            aiPath.destination = new Vector3(target.x, target.y, 0);
        }

        public void SetMoveSpeed(float speed)
        {
            aiPath.maxSpeed = speed;
        }

        public override void OnRecycle()
        {
            base.OnRecycle();

            // Runs after the base recycle, leaving a pooled agent with movement and avoidance off
            // until SetEnabled(true).
            SetEnabled(false);
        }
    }
}
