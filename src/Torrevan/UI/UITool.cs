/*
 * Static helpers for UI. Most fit the display to a design range of width/height aspects between
 * 9:20 and 9:16. A wider screen gets a centered pillarboxed camera viewport, and a taller screen
 * below 9:20 gets a letterboxed one. A 3D camera's vertical field of view is rescaled so its
 * horizontal view matches the design aspect. Other helpers format remaining time from configured
 * tip strings and test whether the pointer is over UI, sharing one static raycast buffer.
 */
using Torrevan.Controller;
using Torrevan.Data.Config;
using UnityEngine;
using Fenleno.Utils;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Torrevan.UI
{
    public class UITool
    {
	    public static bool IsShowLog = true;

        /// <summary>
        /// As numbers, 9/16 = 0.5625, 6/13 ≈ 0.4615 and 9/20 = 0.45.
        /// </summary>
        public const float DesignMaxAspect = 9.0f / 16.0f;//最大屏幕比例，宽除以高
        public const float DesignMinAspect = 6.0f / 13.0f;
	    public const float SupportMinAspect = 9f / 20f;//最小支持比例，宽除以高
		
	    public static float RealScreenWidth => Screen.width;
	    public static float RealScreenHeight => Screen.height;

        public static float RealHeightWidthRatio => RealScreenHeight / RealScreenWidth;
        public static float RealAspect => RealScreenWidth / RealScreenHeight;

	    /// <summary>
	    /// 1080×1920 (0.5625) and 1080×2400 (0.45) need no rim; 1536×2048 (0.75) and 1080×2520
	    /// (≈0.4286) do.
	    /// </summary>
	    public static bool IsNeedScreenFitRim => (RealAspect > DesignMaxAspect) || (RealAspect < SupportMinAspect);
		
		
        public static float ScreenFit3DCamera(Camera camera, float designAspectRatio = DesignMaxAspect, float maxAspectRatio = DesignMaxAspect, float minAspectRatio = SupportMinAspect)
        {
            if (!camera)
            {
                // Without a camera nothing changes, and the scale returned is 1.
                return 1;
            }
            ScreenFitCameraViewport(camera);
            
            float scale;
            // The aspect is read after the viewport is fitted and then clamped, so a pillarboxed
            // or letterboxed camera is treated as the edge of the supported range.
            float aspectRatio = camera.aspect;
            aspectRatio = Mathf.Clamp(aspectRatio, minAspectRatio, maxAspectRatio);

	        var curFov = camera.fieldOfView * Mathf.Deg2Rad;
	        var designFov = 2.0f * Mathf.Atan(designAspectRatio * Mathf.Tan(curFov * 0.5f));
	        
            // Trace: fov 60°, design 0.5625, aspect 0.45 gives half-angle tangents 0.5774 → 0.3248
            // (horizontal) → 0.7217. That makes the new fov ≈ 71.6° and the scale ≈ 1.19.
            var targetFov =  2.0f * Mathf.Atan(Mathf.Tan(designFov * 0.5f ) / aspectRatio);
	        var oldFov = camera.fieldOfView;
	        var newFov = targetFov * Mathf.Rad2Deg;
	        scale = newFov / oldFov;
            camera.fieldOfView = newFov;


            var cinemachineBrain = camera.GetComponent<Cinemachine.CinemachineBrain>();
            if (cinemachineBrain && cinemachineBrain.ActiveVirtualCamera != null)
            {
                var cinemachineVirtualCamera = cinemachineBrain.ActiveVirtualCamera as Cinemachine.CinemachineVirtualCamera;
                if (cinemachineVirtualCamera)
                {
                    // The active virtual camera's lens gets the same fov, so the value the brain
                    // applies from it matches the fitted one.
                    cinemachineVirtualCamera.m_Lens.FieldOfView = newFov;
                }
            }

            if (IsShowLog)
            {
	            Debug.Log($"ScreenFit3DCamera fov:{oldFov} -> {camera.fieldOfView}  scale:{scale}");
            }

            return scale;
        }

        public static void ScreenFitCanvas(Canvas canvas)
        {
            if (IsNeedScreenFitRim && canvas.worldCamera)
            {
	            ScreenFitCameraViewport(canvas.worldCamera);
            }
        }

        public static void ScreenFitCameraViewport(Camera camera)
        {
            // Pillarbox at 0.75: rectAspect = 0.5625 / 0.75 = 0.75, so the viewport is x 0.125,
            // width 0.75. Letterbox at ≈0.4286: rectAspect ≈ 0.952, so the viewport is y ≈ 0.024,
            // height ≈ 0.952.
            if (RealAspect > DesignMaxAspect)
            {
	            var rectAspect = DesignMaxAspect / RealAspect;
	            camera.rect = new Rect((1f - rectAspect) / 2f, 0f, rectAspect, 1f);
            }
            else if (RealAspect < SupportMinAspect)
            {
	            var rectAspect = (RealAspect / SupportMinAspect);
                camera.rect = new Rect(0f, (1f - rectAspect) / 2f, 1f, rectAspect);
            }
        }

        public static string GetLeftTimeString(long seconds, bool withSpace = false, bool containsSeconds = true)
        {
            // The largest non-zero unit picks the format, and the TimeSpan components fill it. For
            // example, 3725 s is 1 h 2 min 5 s, formatted with (1, 2, 5); 0 falls through to the
            // seconds-only tip with 0.
            var leftSecond = new System.TimeSpan(seconds * System.TimeSpan.TicksPerSecond);
            if (leftSecond.Days > 0)
            {
                var tipType = withSpace ? (containsSeconds ? TipType.LeftTimeWithSpaceDayHourMinuteSecond : TipType.LeftTimeWithSpaceDayHourMinute) : (containsSeconds ? TipType.LeftTimeDayHourMinuteSecond : TipType.LeftTimeDayHourMinute);
                return string.Format(WorldMgr.Instance.World.cfgData.GetTip(tipType), leftSecond.Days, leftSecond.Hours, leftSecond.Minutes, leftSecond.Seconds);
            }
            
            if (leftSecond.Hours > 0)
            {
                var tipType = withSpace ? (containsSeconds ? TipType.LeftTimeWithSpaceHourMinuteSecond : TipType.LeftTimeWithSpaceHourMinute) : (containsSeconds ? TipType.LeftTimeHourMinuteSecond : TipType.LeftTimeHourMinute);
                return string.Format(WorldMgr.Instance.World.cfgData.GetTip(tipType), leftSecond.Hours, leftSecond.Minutes, leftSecond.Seconds);            
            }
            
            if (leftSecond.Minutes > 0)
            {
                var tipType = withSpace ? (containsSeconds ? TipType.LeftTimeWithSpaceMinuteSecond : TipType.LeftTimeMinute) : (containsSeconds ? TipType.LeftTimeMinuteSecond : TipType.LeftTimeMinute);
                return string.Format(WorldMgr.Instance.World.cfgData.GetTip(tipType), leftSecond.Minutes, leftSecond.Seconds);            
            }
            
            return string.Format(WorldMgr.Instance.World.cfgData.GetTip(TipType.LeftTimeSecond), leftSecond.Seconds);
        }

        public static Vector2 GetScreenFitOffset()
        {
            if (RealAspect > DesignMaxAspect)
            {
                var rectAspect = DesignMaxAspect / RealAspect;
                // The offset is in reference units: the wide case takes the screen width at a
                // height of 1920, and the tall case the height at a width of 1080. Examples:
                // aspect 0.75 gives x = 0.125 × 1440 = 180; aspect ≈0.4286 gives y ≈ 0.024 × 2520
                // ≈ 60.
                return new Vector2((1f - rectAspect) / 2f * (1920f * RealAspect), 0);
            }
            else if(RealAspect < SupportMinAspect)
            {
                var rectAspect = (RealAspect / SupportMinAspect);
                var offset = (1f - rectAspect) / 2f * (1080f / RealAspect);
                return new Vector2(0, offset);
            }

            return Vector2.zero;
        }
        
        /// <summary>
        /// Shared by both pointer checks so each call reuses the list and the event data; each call
        /// overwrites the previous results.
        /// </summary>
        static readonly System.Collections.Generic.List<RaycastResult> results = new System.Collections.Generic.List<RaycastResult>();
        static PointerEventData pointerEventData;
        
        public static bool IsPointerOverUIObject()
        {
            if (pointerEventData == null)
            {
                pointerEventData = new PointerEventData(EventSystem.current);
            }
            // Only the mouse position's x and y are used.
            pointerEventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            results.Clear();
               
            EventSystem.current.RaycastAll(pointerEventData, results);
            return results.Count > 0;
        }
        
        public bool IsPointerOverUIObject(Canvas canvas, Vector2 screenPosition) 
        {
            if (pointerEventData == null)
            {
                pointerEventData = new PointerEventData(EventSystem.current);
            }   
            pointerEventData.position = screenPosition;
            results.Clear();
            
            // Only this canvas's GraphicRaycaster is tested, so its object must have one, unlike
            // the static overload, which raycasts through the whole EventSystem.
            var gr = canvas.gameObject.GetComponent<GraphicRaycaster>();
            gr.Raycast(pointerEventData, results);
            return results.Count > 0;
        }
    }
}
