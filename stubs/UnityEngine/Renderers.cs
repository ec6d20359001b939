// Stand-in for UnityEngine (Unity engine): Renderer, MeshRenderer, SpriteRenderer, TextMesh, Canvas, CanvasGroup (plain stored state; nothing is drawn).
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Instance;
        public Material sharedMaterial { get; set; }
        // Like Unity, the first read makes this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_Instance == null && sharedMaterial != null) { m_Instance = new Material(sharedMaterial); sharedMaterial = m_Instance; }
                return m_Instance;
            }
            set { m_Instance = value; sharedMaterial = value; }
        }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    /// <summary>
    /// Unity also defines WorldSpace = 2, which this stub lacks.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public static class StaticBatchingUtility
    {
        // Batching only changes how things are drawn; nothing is drawn here.
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }

    public static class RectTransformUtility
    {
        // Screen point to the rect's local plane, seen through cam (null: screen-space overlay).
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -1000f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            var normal = rect.rotation * Vector3.back;
            var plane = new Plane(normal, rect.position);
            float enter;
            if (!plane.Raycast(ray, out enter) && Math.Abs(Vector3.Dot(ray.direction, normal)) < 1e-6f) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }
    }
}
