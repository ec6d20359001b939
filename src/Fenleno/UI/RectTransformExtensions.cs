using UnityEngine;

namespace Fenleno.UI
{
    /// <summary>
    /// World-space rects of UI elements: the rect's size scaled by lossyScale, placed with its pivot
    /// on the transform's world position.
    /// </summary>
    public static class RectTransformExtensions
    {
        public static Rect WorldRect(this RectTransform rectTransform)
        {
            Vector2 size = Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale);
            return new Rect(rectTransform.WorldRectPosition(), size);
        }

        /// <summary>
        /// The world position of the rect's lower-left corner; at zero scale it is the pivot's.
        /// </summary>
        public static Vector3 WorldRectPosition(this RectTransform rectTransform)
        {
            Vector2 size = Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale);
            Vector3 position = rectTransform.position;
            position.x -= rectTransform.pivot.x * size.x;
            position.y -= rectTransform.pivot.y * size.y;
            return position;
        }
    }
}
