/*
 * Keeps an object on a sphere around the planet whose radius is the planet radius plus offset, and
 * stores its spot as the planet's polar coordinates. Stick projects a world point radially onto
 * that sphere; SetPosition goes the other way, from polar coordinates. Rotation faces a point one
 * polar step away, with up pointing out from the centre. Without a planet, positions pass through
 * unchanged.
 */
using UnityEngine;

namespace Torrevan.Display
{
    public class PlanetSticker : Sticker
    {
        public Planet planet;

        /// <summary>
        /// + binds tighter than ??, so with no planet, offset + null is null and the result is 0,
        /// ignoring offset.
        /// </summary>
        public float Radius => offset + planet?.radius ?? 0;

        public override void Init(ECS.TorrevanWorld world)
        {
            this.planet = world.planet;
        }

        public override void Stick(Vector3 worldPos)
        {
            if (planet)
            {
                transform.position = GetStickPosition(worldPos);
                UpdatePosition();
            }
        }

        public override void SetRotation(Vector2 forward)
        {
            if (planet)
            {
                // Example: position (10,20) with forward (0,1) aims at polar point (10,21).
                var target = position + forward;
                var targetPosition = planet.PolarToCartesian(target, Radius);
                var curPos = transform.position;
                // Up is the radial direction from the planet centre to the object.
                var rot = Quaternion.LookRotation(targetPosition - curPos, curPos - planet.transform.position);
                transform.rotation = rot;
            }
        }

        public override Vector3 GetStickPosition(Vector3 worldPos)
        {
            if (planet)
            {
                var center = planet.transform.position;
                // A world point at the centre normalizes to zero, so it maps to the centre itself.
                return center + (worldPos - center).normalized * Radius;
            }
            return worldPos;
        }

        public override void UpdatePosition()
        {
            // Re-reads the polar position from the current transform.
            position = GetPosition();
        }

        public override void SetPosition(Vector2 pos)
        {
            if (planet)
            {
                transform.position = planet.PolarToCartesian(pos, Radius);
            }
            // position is stored even without a planet, in which case the transform is left alone.
            position = pos;
        }

        public void UpdateUpRotation()
        {
            // Faces the +y polar direction from the current spot.
            SetRotation(Vector2.up);
        }

        public override Vector2 GetPosition()
        {
            if (planet)
            {
                return planet.CartesianToPolar(transform.position);
            }
            return transform.position;
        }
    }
}
