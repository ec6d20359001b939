using UnityEngine;

namespace Fenleno.Utils
{
    /// <summary>
    /// Reads the first touch through Input, as on a phone.
    /// </summary>
    public static class InputTool
    {
        public static bool HasTouchInput()
        {
            return Input.touchCount > 0;
        }

        /// <summary>
        /// True when the first touch is in the given phase this frame.
        /// </summary>
        public static bool GetTouchState(TouchPhase touchPhase)
        {
            return Input.touchCount > 0 && Input.GetTouch(0).phase == touchPhase;
        }

        /// <summary>
        /// The first touch's screen position in pixels; with no touch, the last input position.
        /// </summary>
        public static Vector3 GetInputScreenSpacePosition()
        {
            if (Input.touchCount > 0)
            {
                return Input.GetTouch(0).position;
            }
            return Input.mousePosition;
        }

        /// <summary>
        /// The screen position divided by the screen size, so 0..1 on both axes.
        /// </summary>
        public static Vector3 GetInputScreenSpacePositionNormalized()
        {
            Vector3 position = GetInputScreenSpacePosition();
            return new Vector3(position.x / Screen.width, position.y / Screen.height, 0);
        }

        /// <summary>
        /// Casts the camera's ray through the input position against the colliders on layerMask.
        /// </summary>
        public static bool CheckRaycast(Camera camera, int layerMask, out RaycastHit hitInfo)
        {
            Ray ray = camera.ScreenPointToRay(GetInputScreenSpacePosition());
            return Physics.Raycast(ray, out hitInfo, Mathf.Infinity, layerMask);
        }
    }
}
