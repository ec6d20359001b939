/*
 * Hides the direct children of a ScrollRect's content while they lie outside a Mask by setting
 * their local scale to zero, and gives them back their saved scale once they overlap it again.
 * Refresh records each child with its world rect and normal scale. Every scroll event then tests
 * each recorded child against the mask's current world rect. Nothing is hidden until Refresh has
 * run and a scroll event follows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenleno.UI
{
    public class HideOutOfMaskItem : MonoBehaviour
    {
        public ScrollRect scrollRect;
        public Mask mask;

        private UnityEngine.Rect maskRect;



        private List<RectTransform> items = new List<RectTransform>();
        private List<UnityEngine.Rect> rects = new List<Rect>();
        private List<UnityEngine.Vector3> scales = new List<Vector3>();

        private void Awake()
        {
            if (!scrollRect) scrollRect = GetComponent<ScrollRect>();
            if (!mask) mask = GetComponentInChildren<Mask>();

            if (mask)
            {
                maskRect = mask.rectTransform.WorldRect();
            }

            scrollRect.onValueChanged.AddListener(OnScrollChange);
        }

        public void Refresh()
        {
            if (!mask) return;

            if (items.Count > 0)
            {
                // Saved scales are restored before taking a new snapshot, so a hidden item's zero
                // scale is never recorded as its normal scale. A child destroyed since the last
                // Refresh is skipped.
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i]) items[i].localScale = scales[i];
                }
            }

            items.Clear();
            rects.Clear();
            scales.Clear();
            var content = scrollRect.content;
            var count = content.childCount;
            for (int i = 0; i < count; i++)
            {
                RectTransform child = content.GetChild(i) as RectTransform;
                items.Add(child);
                // The size recorded here is reused on every scroll, so a child resized after
                // Refresh is tested with its old size until Refresh runs again.
                rects.Add(child.WorldRect());
                scales.Add(child.localScale);
            }
        }

        public void OnScrollChange(Vector2 vec)
        {
            if (!mask) return;

            maskRect = mask.rectTransform.WorldRect();

            for (int i = 0; i < items.Count; i++)
            {
                if (!items[i]) continue;
                var _scale = scales[i];

                Vector3 rectPosition = items[i].WorldRectPosition();
                var scale = items[i].localScale;
                // A zero-scaled item's position is moved back by its pivot times its recorded
                // size; with pivot (0.5, 0.5) and size (100, 40) it shifts by (50, 20).
                if (scale == Vector3.zero)
                {
                    var pivot = items[i].pivot;
                    rectPosition.x -= pivot.x * rects[i].size.x;
                    rectPosition.y -= pivot.y * rects[i].size.y;
                }

                var _rect = new Rect(rectPosition, rects[i].size);
                var isOverlapping = _rect.Overlaps(maskRect);

                // The scale comes from the saved values, not the current one, so a later Refresh
                // still records the normal scale.
                items[i].localScale = isOverlapping ? _scale : Vector3.zero;
            }
        }
    }
}
