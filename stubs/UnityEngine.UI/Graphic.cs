// Stand-in for UnityEngine.UI (Unity UI): Graphic, Image, Text, Mask, GraphicRaycaster and LayoutRebuilder.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A visible UI element: a colour and a rect; raycastTarget makes it catch pointer raycasts.</summary>
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Filled = 3 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Type type { get { return m_Type; } set { m_Type = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public virtual void SetNativeSize()
        {
            var rt = rectTransform;
            if (m_Sprite == null || rt == null) return;
            var r = m_Sprite.rect;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(r.width, r.height);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    /// <summary>Clips its children; raycasts only hit children inside its rect.</summary>
    public class Mask : UIBehaviour
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    /// <summary>
    /// Raycasts the graphics of its canvas (children not under a nested canvas that has its own raycaster):
    /// active, enabled raycast targets whose rect holds the screen point, not under a CanvasGroup that
    /// blocks no raycasts and inside every enclosing Mask.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        static readonly Vector3[] s_Corners = new Vector3[4];

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            var graphics = canvas.GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.IsActive() || g.rectTransform == null) continue;
                var own = g.GetComponentInParent<Canvas>();
                if (own != canvas && own.GetComponent<GraphicRaycaster>() != null) continue;
                var cam = EventCamera(own);
                if (!Contains(g.rectTransform, eventData.position, cam) || !PassesParents(g.transform, eventData.position, cam)) continue;
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, sortingOrder = own.sortingOrder, depth = i });
            }
        }

        static Camera EventCamera(Canvas canvas)
        {
            return canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        }

        static bool PassesParents(Transform t, Vector2 point, Camera cam)
        {
            bool groupsDone = false;
            for (; t != null; t = t.parent)
            {
                if (!groupsDone)
                {
                    var group = t.GetComponent<CanvasGroup>();
                    if (group != null && group.enabled)
                    {
                        if (!group.blocksRaycasts) return false;
                        if (group.ignoreParentGroups) groupsDone = true;
                    }
                }
                var mask = t.GetComponent<Mask>();
                if (mask != null && mask.IsActive() && !Contains(mask.rectTransform, point, cam)) return false;
            }
            return true;
        }

        internal static bool Contains(RectTransform rt, Vector2 point, Camera cam)
        {
            if (rt == null) return false;
            rt.GetWorldCorners(s_Corners);
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = cam != null ? cam.WorldToScreenPoint(s_Corners[i]) : s_Corners[i];
                xMin = Mathf.Min(xMin, p.x); xMax = Mathf.Max(xMax, p.x);
                yMin = Mathf.Min(yMin, p.y); yMax = Mathf.Max(yMax, p.y);
            }
            return point.x >= xMin && point.x <= xMax && point.y >= yMin && point.y <= yMax;
        }
    }

    /// <summary>The stand-in computes no layout (no layout groups exist), so a rebuild has nothing to do.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
