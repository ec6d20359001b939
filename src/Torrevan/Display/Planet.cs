/*
 * Converts between world points and 2D polar coordinates in the planet's local frame, spins the
 * planet through the Angle property, and raycasts from a camera against the Planet layer. Init
 * captures the starting local rotation, so each Angle value is applied relative to it and
 * rotations do not accumulate. An optional debugger transform follows the raycast hit every frame
 * and is hidden when nothing is hit.
 */
using UnityEngine;
using Fenleno.Utils;

namespace Torrevan.Display
{
    public class Planet : MonoBehaviour
    {
        public float radius;
        public Collider planetCollider;
        public Camera raycastCamera;

        public Vector3 axisUp;
        public Vector3 axisForward;
        /// <summary>
        /// Local rotation captured at Init; the Angle setter composes its rotation on top of it.
        /// </summary>
        private Quaternion originRotation;
        public float angle;
        private int layerMask;

        public Transform viewAnchorTop;
        public Transform viewAnchorBottom;
        public Transform contentAnchorTop;
        public Transform contentAnchorBottom;

        public Transform hitPointDebugger;

        public float scrollSpeed = 0.1f;
        public float scrollScale = 1.1f;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            layerMask = LayerMask.GetMask("Planet");

            if(raycastCamera == null)
            {
                // Falls back to the main camera when none is assigned.
                raycastCamera = Camera.main;
            }

            originRotation = transform.localRotation;
            angle = 0;
        }

        public bool CheckRaycast(out RaycastHit hitInfo)
        {
            hitInfo = default;

            // Without a collider reference or a camera, no ray is cast and hitInfo stays default.
            if (!planetCollider || !raycastCamera)
            {
                return false;
            }

            return InputTool.CheckRaycast(raycastCamera, layerMask, out hitInfo);
        }

        public float GetAngle(Vector3 point)
        {
            // Direction from the centre in local space, measured as a signed angle about axisUp
            // from axisForward, in the range -180..180.
            Vector3 localPoint = transform.InverseTransformDirection((point - transform.position));
            return Vector3.SignedAngle(axisForward, localPoint, axisUp);
        }

        public float Angle
        {
            get
            {
                return angle;
            }
            set
            {
                // Turns axisForward by angle degrees about local y, looks along the result with
                // axisUp, and applies that after originRotation. Setting the same value twice
                // gives the same rotation.
                angle = value;
                var offset = Quaternion.Euler(0, angle, 0) * axisForward;
                var rotate = Quaternion.LookRotation(offset, axisUp);
                transform.localRotation = originRotation * rotate;
            }
        }

        public Vector3 PolarToCartesian(Vector2 pos, float radius)
        {
            // The point is in the planet's local frame; TransformPoint adds the planet position.
            var position = MathTool.PolarToCartesian(pos, radius);
            position = transform.TransformPoint(position);
            return position;
        }

        public Vector2 CartesianToPolar(Vector3 position)
        {
            // Only the direction from the centre matters; normalizing drops the distance, so
            // points at any height map to the same polar pair.
            var offset = (position - transform.position).normalized;
            offset = transform.InverseTransformDirection(offset);
            return MathTool.CartesianToPolar(offset);
        }

        private void Update()
        {
            if (hitPointDebugger)
            {
                var hit = CheckRaycast(out RaycastHit hitInfo);
                hitPointDebugger.gameObject.SetActive(hit);
                if (hitPointDebugger.gameObject.activeSelf)
                {
                    hitPointDebugger.position = hitInfo.point;
                }
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (CheckRaycast(out RaycastHit hitInfo))
            {
                // raycastCamera is non-null here because CheckRaycast returned true.
                var start = raycastCamera.transform.position;
                Debug.DrawRay(start, hitInfo.point - start, Color.yellow);
                Gizmos.DrawSphere(hitInfo.point, 1);
            }

            var startPos = transform.position;
            // The planet's axes are drawn 150 units long: up in green, forward in blue.
            Debug.DrawRay(startPos, axisUp * 150, Color.green);
            Debug.DrawRay(startPos, axisForward * 150, Color.blue);
        }
    }
}
