/*
 * Each LateUpdate points this object's up axis at the main camera, with the x offset zeroed so the
 * tilt stays in the y-z plane, then reapplies the local Euler rotation captured at Start. If Start
 * finds no main camera, nothing happens.
 */
using UnityEngine;

namespace Torrevan.Display
{
    public class FaceToCameraComponent : MonoBehaviour
    {
        private Vector3 localRotation;
        private Camera faceCamera;
        private Transform faceCameraTrans;
        private Transform updateTrans;

        private void Start()
        {
            updateTrans = transform;
            localRotation = updateTrans.localEulerAngles;
            if (!faceCamera)
            {
                faceCamera = Camera.main;
                faceCameraTrans = faceCamera ? faceCamera.transform : null;
            }
        }

        private void LateUpdate()
        {
            if (faceCameraTrans)
            {
                var dir = faceCameraTrans.position - transform.position;
                dir.x = 0;
                updateTrans.up = dir.normalized;
                // The Start-time local angles are added on top of the camera-facing pose, so any
                // authored tilt is kept each frame.
                transform.Rotate(localRotation, Space.Self);
            }
        }
    }
}
