/*
 * Collects static helpers for a Unity scene: walking and editing transform hierarchies, splitting
 * slash-separated paths, mapping points between cameras, viewports, planes and canvases, and
 * testing what UI the pointer is over with EventSystem raycasts. Other groups adjust collider
 * bounds, renderer sorting and lightmap data, and handle lists, arrays and reflection-based
 * creation and copying. The delayed-call helpers share one state: the Instance from the Singleton
 * base starts every coroutine, so StopCall and StopAllCoroutine reach only coroutines started
 * through it. DelaySetActive instead hands its work to an ActiveSetter on the given parent.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UObject = UnityEngine.Object;
using System.Text;
using System.Reflection;

namespace Fenleno.Utils
{
    public class Tool : Fenleno.Utils.Singleton<Tool>
    {
        /// <summary>
        /// Read only by StartSample and EndSample.
        /// </summary>
        public static bool isSample = false;

        /// <summary>
        /// Returns the first existing T on the object and adds one only when none is found, so
        /// repeated calls never stack duplicates.
        /// </summary>
        public static T GetOrAddComponent<T>(GameObject ob) where T : Component
        {
            T com = ob.GetComponent<T>();
            if (com == null) com = ob.AddComponent<T>();
            return com;
        }

        /// <summary>
        /// @description 改变节点为新的层级，用于碰撞检测
        /// </summary>
        public static void ChangeLayer(GameObject obj, string name)
        {
            // NameToLayer returns -1 for a name not defined in the project's layer settings, so
            // the name must exist there.
            obj.layer = LayerMask.NameToLayer(name);
        }

        /// <summary>
        /// Depth-first: the node itself is set before its children, and inactive children are
        /// included because Transform.GetChild lists them too.
        /// </summary>
        public static void ChangeLayerRecursively(Transform trans, int layer)
        {
            trans.gameObject.layer = layer;
            for (int i = 0; i < trans.childCount; ++i)
            {
                ChangeLayerRecursively(trans.GetChild(i), layer);
            }
        }

        public static void ChangeTag(GameObject obj, string name)
        {
            obj.tag = name;
        }

        public static void SetStaticRecursively(Transform trans, bool isStatic)
        {
            trans.gameObject.isStatic = isStatic;
            for (int i = 0; i < trans.childCount; ++i)
            {
                SetStaticRecursively(trans.GetChild(i), isStatic);
            }
        }

        /// <summary>
        /// Walks up the parents, putting each name in front with a separator, and stops before
        /// rootTrans, which is left out. For A/B/C with rootTrans A the result is "B/C". Passing
        /// trans equal to rootTrans gives an empty string, and a rootTrans that is not an ancestor
        /// lets the walk run to the hierarchy's top.
        /// </summary>
        public static string GetTransformPath(Transform trans, Transform rootTrans = null)
        {
            StringBuilder path = new StringBuilder();
            while (trans != null && trans != rootTrans)
            {
                if (path.Length != 0)
                {
                    path.Insert(0, "/");
                }
                path.Insert(0, trans.name);
                trans = trans.parent;
            }
            return path.ToString();
        }

        /// <summary>
        /// path: /abc/bdef/c 或者 abc/bdef/c或者 abc
        /// return: c , abc
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetNameInPath(string path)
        {
            // A trailing slash yields an empty string: "abc/" gives "" since nothing follows the
            // last slash.
            int last = path.LastIndexOf("/");
            if (last < 0)
            {
                return path;
            }
            if (last + 1 < path.Length)
            {
                return path.Substring(last + 1);
            }
            return "";
        }

        /// <summary>
        /// path: /abc/bdef/c 或者 abc/bdef/c或者 abc
        /// return: abc , abc
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetRootInPath(string path)
        {
            // All leading slashes are removed first, so "//abc/d" gives "abc"; a path of only
            // slashes becomes empty and returns "" from the no-slash branch.
            while (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }
            int first = path.IndexOf("/");
            if (first < 0)
            {
                return path;
            }
            return path.Substring(0, first);
        }

        /// <summary>
        /// DestroyImmediate removes the child from childCount at once, which is what lets the loop
        /// keep taking index 0; Destroy defers removal, so the count would not drop and the loop
        /// would not end.
        /// </summary>
        public static void ClearTransformChild(Transform trans)
        {
            if (trans != null && trans.childCount > 0)
            {
                while (trans.childCount > 0)
                {
                    UObject.DestroyImmediate(trans.GetChild(0).gameObject);
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order: t itself is checked before its children, and the first match in
        /// that order is returned, or null if none.
        /// </summary>
        public static Transform FindChild(Transform t, string name)
        {
            if (t.name == name)
                return t;
            for (int i = 0, max = t.childCount; i < max; ++i)
            {
                Transform found = FindChild(t.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// 计算obj与base平面的最短距离
        /// </summary>
        public static float GetProjectDistanceBetweenTwoTransform(Transform baseTrans, Transform objTrans)
        {
            Vector3 v = baseTrans.position - objTrans.position;

            //baseTrans.forward为基础平面的法向量，执行投影操作，获取v在基础平面的法向量上的投影
            v = Vector3.Project(v, baseTrans.forward);

            // The magnitude drops the sign, so a point behind the plane gives the same value as
            // one in front: base at the origin facing +Z with obj at (3, 0, -5) or (3, 0, 5) both
            // give 5.
            return v.magnitude;
        }

        /// <summary>
        /// @description 把src camera下某个世界坐标的物体转移到dst下，并保持其相对于dst的投影距离与在src保持一致，
        /// 允许src与dst相对旋转
        /// 允许通过offsetPos世界坐标偏移或offsetScreen屏幕坐标偏移
        /// </summary>
        /// <param name="srcTrans">原物体位置</param>
        /// <param name="srcCamera">原物体所在的摄像机</param>
        /// <param name="dstTrans">目标物体所在的容器（可旋转）</param>
        /// <param name="dstCamera">目标物体所在的容器所在摄像机</param>
        /// <param name="screenPosOffset">在原物体屏幕位置上的偏移</param>
        /// <param name="worldPosOffset">在原物体世界位置上的偏移</param>
        /// <returns>目标世界位置</returns>
        public static Vector3 TransferToAnotherCameraWorldPosition(Transform srcTrans, Camera srcCamera,
            Transform dstTrans, Camera dstCamera, Vector3 screenPosOffset, Vector3 worldPosOffset)
        {
            // Any null argument gives Vector3.zero, which callers cannot tell apart from a real
            // result at the origin.
            if (srcCamera == null || srcTrans == null || dstCamera == null || dstTrans == null)
            {
                return Vector3.zero;
            }
            Vector3 screenPos = srcCamera.WorldToScreenPoint(srcTrans.position + worldPosOffset);
            screenPos += screenPosOffset;
            // ScreenToWorldPoint treats z as depth along the camera's forward axis, so using the
            // distance from dstCamera to dstTrans's plane puts the result at that plane's depth;
            // with dstTrans 10 units ahead of dstCamera the result lies 10 units in front of it at
            // the shifted screen position.
            screenPos.z = GetProjectDistanceBetweenTwoTransform(dstCamera.transform, dstTrans);
            return dstCamera.ScreenToWorldPoint(screenPos);
        }

        /// <summary>
        /// @description 把视图坐标转化成世界坐标, 多个点（求交点在平面一侧时返回Vector.Zero）
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="viewPoints"></param>
        /// <param name="plane"></param>
        /// <returns></returns>
        public static Vector3[] ConvertViewportToWorldPosition(Camera camera, Vector3[] viewPoints, Plane plane)
        {
            Vector3[] targetPositions = new Vector3[viewPoints.Length];
            for (int i = 0; i < targetPositions.Length; ++i)
            {
                Vector3 viewPoint = viewPoints[i];
                Ray ray = camera.ViewportPointToRay(viewPoint);
                float depth = 0;
                // Plane.Raycast is false when the ray is parallel to the plane or meets it behind
                // the ray's origin; those entries stay Vector3.zero, so the output always matches
                // viewPoints in length and order.
                targetPositions[i] = plane.Raycast(ray, out depth) ? ray.GetPoint(depth) : Vector3.zero;
            }
            return targetPositions;
        }

        /// <summary>
        /// @description 把视图坐标转化成世界坐标（求交点在平面一侧时返回Vector.Zero）
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="viewPoint"></param>
        /// <returns></returns>
        public static Vector3 ConvertViewportToWorldPosition(Camera camera, Vector3 viewPoint)
        {
            // Uses the fixed plane y = 0 with an upward normal, so points are found on that plane
            // only.
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            Ray ray = camera.ViewportPointToRay(viewPoint);
            float depth = 0;
            return plane.Raycast(ray, out depth) ? ray.GetPoint(depth) : Vector3.zero;
        }

        /// <summary>
        /// 将一个世界坐标转化成一个UI坐标
        /// </summary>
        /// <param name="point">世界坐标</param>
        /// <param name="canvas">canvas的 rectTransform</param>
        /// <param name="uiCamera">UI画布(canvas)使用的摄像机</param>
        /// <returns></returns>
        public static Vector3 WorldPointToUILocalPoint(Vector3 point, RectTransform canvas, Camera uiCamera)
        {
            // The world point is projected with Camera.main, not uiCamera, which is used only to
            // map the screen point into the canvas rectangle; the returned Vector3 has z = 0 from
            // the Vector2.
            Vector3 ScreenPoint = Camera.main.WorldToScreenPoint(point);
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas, ScreenPoint, uiCamera, out localPoint);
            return localPoint;
        }

        public static bool IsPointerOverGameObject(Vector2 mousePosition, string gameObjectName)
        {
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            // RaycastAll sorts the hits so results[0] is the frontmost object; this overload
            // checks only that one.
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

            if (results.Count > 0)
            {
                if (results[0].gameObject.name == gameObjectName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 鼠标射线是否一致都是name或者containsName,可以是多个containsName
        /// </summary>
        public static bool IsPointerOverGameObject(Vector2 mousePosition, string name, string[] containsName)
        {
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

            if (results.Count > 0)
            {
                bool fined = false;
                for (int i = 0; i < results.Count; ++i)
                {
                    string goname = results[i].gameObject.name;

                    // Any hit that is neither name nor in containsName returns false at once;
                    // otherwise the result is true only if name was hit. With name A and
                    // containsName {B}: hits [A, B] give true, [A, C] false, [B] false.
                    if (!goname.Equals(name) && !containsName.Contains(goname))
                    {
                        return false;
                    }

                    if (goname.Equals(name))
                    {
                        fined = true;
                    }
                }

                return fined;
            }

            return false;
        }

        public static bool IsPointerOverGameObject(Vector2 mousePosition, string[] gameObjectNameList)
        {
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

            if (results.Count > 0)
            {
                // Only the frontmost hit is checked against the list.
                if (gameObjectNameList.Contains(results[0].gameObject.name))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsPointerOverGameObject2(Vector2 mousePosition, string[] gameObjectNameList, string mooduleName)
        {
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

            if (results.Count > 0)
            {
                bool fined = false;
                for (int i = 0; i < results.Count; ++i)
                {
                    string goname = results[i].gameObject.name;

                    // Scans every hit, frontmost first, and returns true at the first one whose
                    // raycaster module is named mooduleName and whose object name is in the list;
                    // otherwise the result is false.
                    if (results[i].module.name.Equals(mooduleName))
                    {
                        if (gameObjectNameList.Contains(goname))
                        {
                            return true;
                        }
                    }
                }

                return fined;
            }

            return false;
        }

        /// <summary>
        /// 根据局部box以及自己的四元数获取一个最大的box,给摄像机用
        /// </summary>
        public static Bounds GetBounds(Bounds bounds, Collider collider)
        {
            // A null collider returns the input bounds unchanged.
            Bounds b = bounds;
            if (collider != null)
            {
                // The local bounds' center and each axis of the size are rotated by the collider's
                // world rotation. Summing the absolute values of the rotated axes gives the box that
                // encloses the rotated one. Rotating size (2,1,1) by 90° about Y gives (1,1,2), and
                // by 45° gives (2.12,1,2.12).
                b.center = collider.transform.rotation * b.center;
                Vector3 sizeX = collider.transform.rotation * new Vector3(b.size.x, 0, 0);
                Vector3 sizeY = collider.transform.rotation * new Vector3(0, b.size.y, 0);
                Vector3 sizeZ = collider.transform.rotation * new Vector3(0, 0, b.size.z);
                Vector3 size;
                size.x = Mathf.Abs(sizeX.x) + Mathf.Abs(sizeY.x) + Mathf.Abs(sizeZ.x);
                size.y = Mathf.Abs(sizeX.y) + Mathf.Abs(sizeY.y) + Mathf.Abs(sizeZ.y);
                size.z = Mathf.Abs(sizeX.z) + Mathf.Abs(sizeY.z) + Mathf.Abs(sizeZ.z);
                b.size = size;
                // The rotated local center is then offset by the world center of the collider's
                // current bounds.
                b.center = b.center + collider.bounds.center;
            }

            return b;
        }

        /// <summary>
        /// Collider.bounds is an empty box while the collider is disabled or its object inactive,
        /// so both are switched on for the read and set back afterwards. Toggling the object runs
        /// its OnEnable and OnDisable callbacks, and activeSelf covers only this object, so an
        /// inactive parent still leaves it inactive in the hierarchy.
        /// </summary>
        public static Bounds GetBounds(Collider colloder)
        {
            var enable = colloder.enabled;
            var active = colloder.gameObject.activeSelf;
            if (!active)
            {
                colloder.gameObject.SetActive(true);
            }

            if (!enable)
            {
                colloder.enabled = true;
            }

            var bounds = colloder.bounds;

            if (!active)
            {
                colloder.gameObject.SetActive(active);
            }

            if (!enable)
            {
                colloder.enabled = enable;
            }

            return bounds;
        }

        /// <summary>
        /// 小数第三位
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="abs"></param>
        /// <returns>  </returns>
        public static Vector3 TrimVector3(Vector3 vector, bool abs = false)
        {
            Vector3 vec = vector;
            for (int i = 0; i < 3; i++)
            {
                // Rounds each axis to three decimals, then optionally takes the absolute value:
                // (-1.23456, 0.0004, 2) with abs gives (1.235, 0, 2).
                vec[i] = Mathf.Round(vec[i] * 1000f) / 1000f;
                if (abs)
                {
                    vec[i] = Mathf.Abs(vec[i]);
                }
            }
            return vec;
        }

        /// <summary>
        /// 设置子mesh的遮罩层级，确保在同一个go中的mesh不会被相互遮挡
        /// </summary>
        /// <param name="go"></param>
        /// <param name="order"></param>
        public static void SetSortingOrder(GameObject go, int order)
        {
            if (go != null)
            {
                // The true argument includes renderers on inactive children as well as on go
                // itself.
                Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
                foreach (Renderer item in renderers)
                {
                    item.sortingOrder = order;
                }
            }
        }

        public static void AddSortingOrder(GameObject go, int order)
        {
            if (go != null)
            {
                Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
                foreach (Renderer item in renderers)
                {
                    // Adds to each renderer's current order, so applying the same offset twice
                    // moves it by twice that amount; a renderer at 3 with order 2 ends at 5.
                    item.sortingOrder += order;
                }
            }
        }

        public static void SetSortingLayer(GameObject go, string sortingLayer)
        {
            if (go != null)
            {
                Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
                foreach (Renderer item in renderers)
                {
                    item.sortingLayerName = sortingLayer;
                }
            }
        }

        /// <summary>
        /// 在子节点实例化的时候会将lightmap信息重置，该函数用于恢复实例化后的节点遮算信息
        /// </summary>
        /// <param name="srcObj"></param>
        /// <param name="dstObj"></param>
        public static void RestoreLightmapData(GameObject srcObj, GameObject dstObj)
        {
            // Copies lightmap index and scale-offset from each src renderer to the dst object at
            // the same position, recursing by child index. The two hierarchies must match in
            // shape: the child count comes from src, and dst needs a Renderer wherever src has
            // one.
            Renderer srcRenderer = srcObj.GetComponent<Renderer>();
            if (srcRenderer != null)
            {
                Renderer dstRenderer = dstObj.GetComponent<Renderer>();
                dstRenderer.lightmapIndex = srcRenderer.lightmapIndex;
                dstRenderer.lightmapScaleOffset = srcRenderer.lightmapScaleOffset;
            }

            int len = srcObj.transform.childCount;
            for (int i = 0; i < len; ++i)
            {
                RestoreLightmapData(srcObj.transform.GetChild(i).gameObject, dstObj.transform.GetChild(i).gameObject);
            }
        }

        public delegate void DelayCallDelegate();
        public delegate void DelayCallDelegateTwoParam(object param1, object param2);

        /// <summary>
        /// The coroutine must have been started on Instance, as DelayCall does, since StopCoroutine
        /// acts only on that behaviour.
        /// </summary>
        public static void StopCall(Coroutine coroutine)
        {
            Instance.StopCallInternal(coroutine);
        }

        private void StopCallInternal(Coroutine coroutine)
        {
            StopCoroutine(coroutine);
        }

        //停止所有协程
        public static void StopAllCoroutine()
        {
            // Stops every coroutine on Instance, including all pending DelayCall and
            // DelayCallEndOfFrame callbacks.
            Instance.StopAllCoroutines();
        }

        /// <summary>
        /// Returns the coroutine handle that StopCall accepts.
        /// </summary>
        public static Coroutine DelayCall(float delay, DelayCallDelegate del)
        {
            return Instance.DelayCallInternal(delay, del);
        }

        private Coroutine DelayCallInternal(float delay, DelayCallDelegate del)
        {
            return StartCoroutine(DelayCallCoroutine(delay, del));
        }

        private IEnumerator DelayCallCoroutine(float delay, DelayCallDelegate del)
        {
            // WaitForSeconds counts scaled time, so with Time.timeScale at 0 the callback does not
            // fire until the scale is raised again.
            yield return new WaitForSeconds(delay);
            if (del != null)
            {
                del();
            }
        }

        //等整个帧运行完毕再调
        public static void DelayCallEndOfFrame(DelayCallDelegate del)
        {
            // WaitForEndOfFrame resumes after the frame has been rendered. No handle is returned,
            // so the call can only be cancelled through StopAllCoroutine.
            Tool.Instance.DelayCallEndOfFrameInternal(del);
        }

        private void DelayCallEndOfFrameInternal(DelayCallDelegate del)
        {
            this.StartCoroutine(DelayCallEndOfFrameCoroutine(del));
        }

        private IEnumerator DelayCallEndOfFrameCoroutine(DelayCallDelegate del)
        {
            yield return new WaitForEndOfFrame();
            if (del != null)
            {
                del();
            }
        }

        //等整个帧运行完毕再调
        public static void DelayCallEndOfFrame(DelayCallDelegateTwoParam del, object param1, object param2)
        {
            // param1 and param2 are captured when this is called and passed unchanged to del at
            // the end of the frame.
            Tool.Instance.DelayCallEndOfFrameInternal(del, param1, param2);
        }

        private void DelayCallEndOfFrameInternal(DelayCallDelegateTwoParam del, object param1, object param2)
        {
            this.StartCoroutine(DelayCallEndOfFrameCoroutine(del, param1, param2));
        }

        private IEnumerator DelayCallEndOfFrameCoroutine(DelayCallDelegateTwoParam del, object param1, object param2)
        {
            yield return new WaitForEndOfFrame();
            if (del != null)
            {
                del(param1, param2);
            }
        }

        /// <summary>
        /// Does nothing if either object is null. The ActiveSetter on parent is enabled each time,
        /// because StopDelaySetActive may have disabled it.
        /// </summary>
        public static void DelaySetActive(GameObject parent, GameObject gameObject, float delay, bool isActive)
        {
            if (parent != null && gameObject != null)
            {
                ActiveSetter active = Tool.GetOrAddComponent<ActiveSetter>(parent);
                active.enabled = true;
                active.DelaySetActive(delay, isActive, gameObject);
            }
        }

        public static void StopDelaySetActive(GameObject parent, bool isCleanup)
        {
            if (parent != null)
            {
                ActiveSetter setter = parent.GetComponent<ActiveSetter>();
                if (setter != null)
                {
                    // isCleanup removes the component; otherwise it is stopped and disabled but
                    // kept, and the next DelaySetActive enables it again.
                    if (isCleanup)
                    {
                        GameObject.Destroy(setter);
                    }
                    else
                    {
                        setter.Stop();
                        setter.enabled = false;
                    }
                }
            }
        }

        #region 仅调试
        public static string GetVector3LogDesc(Vector3 vec)
        {
            // Formats each axis with one decimal: (1.24, 0, -3) gives "( 1.2 , 0.0 , -3.0 )".
            return string.Format("( {0:F1} , {1:F1} , {2:F1} )", vec.x, vec.y, vec.z);
        }
        public static string LogHead(object obj)
        {
            // Gives the full type name in brackets, such as "[Fenleno.Utils.Tool] " for a Tool.
            return "[" + obj.GetType()?.ToString() + "] ";
        }

        public static void StartSample(string name)
        {
            if (isSample)
            {
            }
        }
        public static void EndSample()
        {
            if (isSample)
            {

            }
        }
        #endregion

        /// <summary>
        /// 获取本机IP
        /// </summary>
        /// <param name="addressFamily">本机的网卡IP类型</param>
        /// <returns>IP：192.168.1.102</returns>
        public static string GetLocalIP(AddressFamily addressFamily)
        {
            string IP = "";
            try
            {
                //获取本地的IP地址
                IPHostEntry IpEntry = Dns.GetHostEntry(Dns.GetHostName());
                // Every address of the wanted family overwrites IP, so the last match in the
                // host's list is returned; with no match, or after an exception that is logged,
                // the result is an empty string.
                for (int i = 0; i < IpEntry.AddressList.Length; i++)
                {
                    //从IP地址列表中筛选出IPv4类型的IP地址
                    //AddressFamily.InterNetwork表示此IP为IPv4,
                    //AddressFamily.InterNetworkV6表示此地址为IPv6类型
                    if (IpEntry.AddressList[i].AddressFamily == addressFamily)
                    {
                        IP = IpEntry.AddressList[i].ToString();
                    }
                }
                return IP;
            }
            catch (Exception ex)
            {
                Debug.Log("获取本机IP出错:" + ex.Message);
                return IP;
            }
        }

        public static bool IsArrayNullOrLengthNotEnough(Array a, int length)
        {
            // True for null or for fewer than length elements; an array of 3 with length 4 gives
            // true.
            return null == a || a.Length < length;
        }

        public static bool IsNullOrEmpty(Array array)
        {
            return null == array || array.Length == 0;
        }

        public static bool IsNullOrEmpty(IList list)
        {
            return null == list || list.Count == 0;
        }

        /// <summary>
        /// list 数据随机值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arr"></param>
        public static void RandomArr<T>(List<T> arr)
        {
            // Each position is swapped with an index drawn over the whole list, using a new
            // System.Random on each call.
            System.Random rd = new System.Random();
            for (int i = 0; i < arr.Count; i++)
            {
                int index = rd.Next(arr.Count);
                T t = arr[i];
                arr[i] = arr[index];
                arr[index] = t;
            }
        }

        public static void RandomArr<T>(T[] arr)
        {
            System.Random rd = new System.Random();
            for (int i = 0; i < arr.Length; i++)
            {
                int index = rd.Next(arr.Length);
                T t = arr[i];
                arr[i] = arr[index];
                arr[index] = t;
            }
        }

        public static T GetArrayItem<T>(T[] arr, int index)
        {
            // Returns default(T) for a null array or an index at or past the end.
            if(arr == null)
            {
                return default(T);
            }
            if(index >= arr.Length)
            {
                return default(T);
            }
            return arr[index];
        }

        public static object ListGetItem(IList list, int i)
        {
            // Returns null when the list is null or i is out of range on either side, which
            // callers cannot tell from a stored null.
            if (null != list && i >= 0 && i < list.Count)
            {
                return list[i];
            }
            return null;
        }

        public static void ListAddLong(List<long> list, long v)
        {
            if (null != list)
            {
                list.Add(v);
            }
        }

        public static void ListRemoveLongIndex(List<long> list, int index)
        {
            // Removes only when index is below Count; a null list is ignored.
            if (list != null && list.Count > index)
                list.RemoveAt(index);
        }

        public static void ListAddItem(IList list, object item)
        {
            if (null != list)
            {
                list.Add(item);
            }
        }

        public static void ListRemoveItem(IList list, object item)
        {
            if (null != list)
            {
                list.Remove(item);
            }
        }

        public static void ListClear(IList list)
        {
            if (null != list)
            {
                list.Clear();
            }
        }

        /// <summary>
        /// A null list counts as 0.
        /// </summary>
        public static int ListCount(IList list)
        {
            if (null != list)
            {
                return list.Count;
            }
            return 0;
        }

        public static void GetRandomElements(IList src, IList dst, int count)
        {
            // Appends to dst without clearing it; a null or empty src or a null dst adds nothing.
            if (null == src || src.Count == 0 || null == dst)
            {
                return;
            }

            // A count of zero or less, or one at least src.Count, copies all of src in order.
            if (src.Count <= count || count <= 0)
            {
                int i = 0;
                for (i = 0; i < src.Count; i++)
                {
                    dst.Add(src[i]);
                }
                return;
            }

            if (count == 1)
            {
                // Random.Range with int arguments excludes the upper bound, so any index from 0 to
                // src.Count - 1 can be drawn.
                dst.Add(src[UnityEngine.Random.Range(0, src.Count)]);
                return;
            }

            // Draws without replacement from a pool of indices. For 5 items and count 2: pool
            // [0..4], r = 3 adds src[3] and leaves [0, 1, 2, 4]; r = 0 then adds src[0].
            List<int> tmp = new List<int>(src.Count);
            for (int j = 0; j < src.Count; j++)
            {
                tmp.Add(j);
            }

            for (int j = 0; j < count; j++)
            {
                int r = UnityEngine.Random.Range(0, tmp.Count);
                dst.Add(src[tmp[r]]);
                tmp.RemoveAt(r);
            }
        }

        public static Type GetTypeByName(String name)
        {
            System.Reflection.Assembly[] asmArr = System.AppDomain.CurrentDomain.GetAssemblies();
            // Searches assemblies in reverse of the order GetAssemblies returns them and takes the
            // first that defines name; name must be the full name, namespace included. Returns
            // null if none does.
            foreach (System.Reflection.Assembly asm in asmArr.Reverse())
            {
                Type type = asm.GetType(name);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        public static object CreateInstance(string typeStr)
        {
            // Type.GetType without an assembly-qualified name looks only in the calling assembly
            // and the core library, so the search over every loaded assembly is the fallback.
            // Activator.CreateInstance needs a public parameterless constructor.
            System.Type t = System.Type.GetType(typeStr);
            if (t == null)
            {
                t = GetTypeByName(typeStr);
            }
            if (t == null)
            {
                Debug.LogError("CreateInstance Error, Cannot GetType:" + typeStr);
                return null;
            }
            return Activator.CreateInstance(t);
        }

        public static string GetEnumStrValue(Enum enumValue)
        {
            // Enum.GetName returns null for a value that has no named member, such as a
            // combination of flags.
            return Enum.GetName(enumValue.GetType(), enumValue);
        }

        /// <summary>
        /// 基于反射实现按字段值拷贝
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T DeepCopyByReflection<T>(T obj)
        {
            // Strings, null and value types are returned as they are; a struct is copied by value,
            // so reference fields inside it stay shared with the original.
            if (obj is string || obj == null || obj.GetType().IsValueType)
            {
                return obj;
            }
            // An array is copied element by element (one dimension), so a list's storage is
            // copied with it.
            if (obj is Array array)
            {
                var copy = Array.CreateInstance(obj.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(DeepCopyByReflection(array.GetValue(i)), i);
                }
                return (T)(object)copy;
            }
            // At the top level, a type without a parameterless constructor throws here; this call
            // is not inside the try.
            var result = Activator.CreateInstance(obj.GetType());
            // GetFields does not return private fields declared on base classes, so those keep
            // their constructor values. Static fields are shared by the type and are not copied.
            var fieldInfoArray = obj.GetType()
                .GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var fieldInfo in fieldInfoArray)
            {
                try
                {
                    // A field whose copy or assignment throws is skipped and keeps the value the
                    // constructor gave it.
                    fieldInfo.SetValue(result, DeepCopyByReflection(fieldInfo.GetValue(obj)));
                }
                catch
                {
                    // ignored
                }
            }

            return (T)result;
        }

        /// <summary>
        /// An instance method, so it is reached through Instance; format N gives 32 hex digits with
        /// no hyphens.
        /// </summary>
        public string GetGuid()
        {
            Guid guid = Guid.NewGuid();
            return guid.ToString("N");
        }
    }
}
