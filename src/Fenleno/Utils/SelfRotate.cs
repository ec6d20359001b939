using UnityEngine;

namespace Fenleno.Utils
{
    public class SelfRotate : MonoBehaviour
    {
        public Vector3 rotateSpeed;

        protected Transform cachedTransform;

        // Use this for initialization
        void Awake()
        {
            cachedTransform = transform;
        }

        // Update is called once per frame
        void Update()
        {
            // rotateSpeed is in degrees per second on each axis, applied relative to the parent.
            cachedTransform.localEulerAngles += rotateSpeed * Time.deltaTime;
        }
    }
}
