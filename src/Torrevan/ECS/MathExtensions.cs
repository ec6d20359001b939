/*
 * Vector helpers for game logic. They step a point toward a target by at most a given distance in
 * 3D or 2D, test whether two rotations are nearly equal, and rotate a 2D vector by an angle in
 * degrees.
 */
using Unity.Mathematics;
using UnityEngine;

namespace Torrevan.ECS
{
    public static class MathExtensions
    {
        public static float3 MoveTowards(float3 current, float3 target, float maxDistanceDelta)
        {
            float dx = target.x - current.x;
            float dy = target.y - current.y;
            float dz = target.z - current.z;

            float distanceSquared = dx * dx + dy * dy + dz * dz;

            // Returns the target when the point is already there or within one step of it. The
            // zero check also prevents the division by a zero distance below.
            if (distanceSquared == 0 || distanceSquared <= maxDistanceDelta * maxDistanceDelta)
            {
                return target;
            }

            var distance = math.sqrt(distanceSquared);
            // Moves along the unit direction scaled by the step. Example: current (0,0,0), target
            // (3,4,0), step 2 gives distance 5 and a result of (1.2,1.6,0).
            return new float3(
                current.x + dx / distance * maxDistanceDelta,
                current.y + dy / distance * maxDistanceDelta,
                current.z + dz / distance * maxDistanceDelta);
        }

        public static float2 MoveTowards(float2 current, float2 target, float maxDistanceDelta)
        {
            float dx = target.x - current.x;
            float dy = target.y - current.y;

            float distanceSquared = dx * dx + dy * dy;

            // Same snap rule as the 3D overload: at the target or within one step, return the
            // target.
            if (distanceSquared == 0 ||
                distanceSquared <= maxDistanceDelta * maxDistanceDelta)
            {
                return target;
            }

            var distance = math.sqrt(distanceSquared);
            return new float2(
                current.x + dx / distance * maxDistanceDelta,
                current.y + dy / distance * maxDistanceDelta);
        }

        public static bool Approximately(Quaternion quaternionA, Quaternion quaternionB, float acceptableRange)
        {
            // |dot| is 1 both for identical quaternions and for q and -q, which describe the same
            // rotation. So 1 - |dot| near 0 means the two rotations match within acceptableRange.
            return 1 - (Mathf.Abs(Quaternion.Dot(quaternionA, quaternionB))) < acceptableRange;
        }

        public static Vector2 Rotate(this Vector2 v, float degrees)
        {
            float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
            float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);

            // The original components are kept so that the y formula uses the unrotated x rather
            // than the new one.
            float tx = v.x;
            float ty = v.y;
            v.x = (cos * tx) - (sin * ty);
            v.y = (sin * tx) + (cos * ty);
            return v;
        }
    }
}
