/*
 * Keeps the ground camera's dolly cart on its path and clamps its position. Awake takes the range
 * from the path and computes an offset for the screen aspect. That offset is 0 at RealAspect
 * 0.5625 or wider, rises as the aspect narrows, and reaches the full longScreenFitOffsetPos at
 * 0.45 or narrower. The Position setter clamps to minPos + offset up to maxPos +
 * exitLimitOffsetPos - offset.
 */
using UnityEngine;
using Cinemachine;
using Torrevan.ECS;
using Torrevan.UI;
namespace Torrevan.Display
{
    public class GroundCameraController : MonoBehaviour
    {
        public CinemachineVirtualCamera cinemachineCamera;
        public CinemachineDollyCart cart;
        public CinemachineSmoothPath path;
        public float maxPos = -1;
        public float scrollSpeed = .2f;
        public float scrollScale = 1;
        public float minPos;
        public float screenFitOffsetPos;
        public float longScreenFitOffsetPos;
        public float exitLimitOffsetPos;
        public Animator animator;
        TorrevanWorld torrevanWorld;
        private void Awake()
        {
            if (animator == null)
                animator = GetComponentInChildren<Animator>();
            // A maxPos of zero or below means the path's own end is used.
            if (maxPos <= 0)
				maxPos = path.MaxPos;
            minPos = path.MinPos;
            screenFitOffsetPos = Mathf.Clamp01(1 - Mathf.InverseLerp(.45f, .5625f, UITool.RealAspect));
            Debug.Log($"GroundCameraController screenFitOffsetFactor:{screenFitOffsetPos}" +
                $" screenFitOffsetPos:{screenFitOffsetPos * longScreenFitOffsetPos}");
            screenFitOffsetPos *= longScreenFitOffsetPos;
        }
        public float Position
        {
            get
            {
                return cart.m_Position;
            }
            set
            {
                float min = minPos + screenFitOffsetPos;
                float max = maxPos + exitLimitOffsetPos - screenFitOffsetPos;
                cart.m_Position = Mathf.Clamp(value, min, max);
            }
        }
        
        public float GetPosition(Vector3 worldPosition)
        {
            // Start segment 0 and search radius -1 search the whole path, sampling 100 steps per
            // segment; the result is a path position.
            return path.FindClosestPoint(worldPosition, 0, -1, 100);
        }
    }
}
