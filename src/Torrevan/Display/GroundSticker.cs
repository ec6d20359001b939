/*
 * Keeps an object on the nav mesh by snapping each placement to the nearest nav-mesh point and
 * storing that point's x/z as the 2D stick position. Rotation re-projects the grid's world axes at
 * the object's current spot, so the object tilts with the surface. A disabled component ignores
 * position and rotation calls. Grid also uses the static snap for its nav-mesh conversions.
 */
using Torrevan.ECS;
using UnityEngine;
using UnityEngine.AI;

namespace Torrevan.Display
{
    public class GroundSticker : Sticker
    {
        private Grid grid;

        /// <summary>
        /// grid is only set here, so SetRotation does nothing until Init has run.
        /// </summary>
        public override void Init(TorrevanWorld world)
        {
            grid = world.grid;
        }

        public override void Stick(Vector3 worldPos)
        {
            if (!this.enabled)
            {
                return;
            }
            var stickPosition = GetStickPosition(worldPos);
            // The stick position is the snapped point's x and z; its height is not stored.
            position = new Vector2(stickPosition.x, stickPosition.z);
            transform.position = stickPosition;
        }

        public override void SetRotation(Vector2 forward)
        {
            if (!grid)
            {
                return;
            }

            if (!this.enabled)
            {
                return;
            }

            var curPos = this.transform.position;
            // Snapping points one grid step ahead and one to the right samples the local surface.
            // The cross product of the two offsets then serves as the up vector.
            var curForwardPos = GetStickPosition(curPos + grid.worldForward);
            var curRightPos = GetStickPosition(curPos + grid.worldRight);

            var closestForwardOffset = curForwardPos - curPos;
            var closestRightOffset = curRightPos - curPos;
            var closestUpOffset = Vector3.Cross(closestForwardOffset, closestRightOffset);

            // Angle from stick +y to the requested direction. Example: forward (1,0) gives -90,
            // which turns the forward offset 90 degrees clockwise about world y.
            float angle = Vector2.SignedAngle(Vector2.up, forward);
            closestForwardOffset = Quaternion.Euler(0, angle, 0) * closestForwardOffset;

            var rot = Quaternion.LookRotation(closestForwardOffset, closestUpOffset);
            this.transform.rotation = rot;
        }

        public override void UpdatePosition()
        {
            if (!this.enabled)
            {
                return;
            }

            // Re-snaps the current transform position, which also refreshes position.
            Stick(this.transform.position);
        }

        /// <summary>
        /// Returns the value cached by the last Stick; nothing is resampled.
        /// </summary>
        public override Vector2 GetPosition()
        {
            return position;
        }

        public override Vector3 GetStickPosition(Vector3 worldPos)
        {
            return GetStickPositionByWorldPosition(worldPos);
        }

        public override void SetPosition(Vector2 pos)
        {
            if (!this.enabled)
            {
                return;
            }

            // The 2D position is read as x/z, and the current height is kept as the starting point
            // for the snap.
            var targetPr = new Vector3(pos.x, this.transform.position.y, pos.y);
            Stick(targetPr);
        }

        public static Vector3 GetStickPositionByWorldPosition(Vector3 worldPos)
        {
            // Searches at unlimited distance over all areas. On failure it logs an error and
            // returns the input unchanged.
            if (NavMesh.SamplePosition(worldPos, out var navHit, float.MaxValue, ~0))
            {
                return navHit.position;
            }
            Debug.LogError("GetStickPositionByWorldPosition NavMesh.SamplePosition failed!");
            return worldPos;
        }
    }
}
