/*
 * Covers the unused screen area with rim bars that depend on the real screen aspect ratio.
 * InitTransform first hides every rim node. Screens wider than 9:16 get left and right bars sized
 * to the horizontal fit offset. Screens narrower than 9:20 get top and bottom bars sized to the
 * vertical offset, and anything in between gets no bars. After that it defers to the base
 * implementation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Torrevan.UI
{
    public class PanelScreenFitRim : PanelBase
    {
        static string PrefabPath => "Common/P_PanelScreenFitRim";
        
        const int INDEX_LEFT = 0;
        const int INDEX_RIGHT = 1;
        const int INDEX_TOP = 2;
        const int INDEX_BOTTOM = 3;

        /// <summary>
        /// These two indexes are only touched by the hide-all loop, so those nodes stay hidden.
        /// </summary>
        const int INDEX_LEFT_TV = 4;
        const int INDEX_RIGHT_TV = 5;
        
        /// <summary>
        /// 左，右，上，下
        /// </summary>
        public RectTransform[] rimNodes;
        
        protected override bool InitTransform()
        {
            for (int i = 0; i < rimNodes.Length; i++)
            {
                rimNodes[i].gameObject.SetActive(false);
            }

            // Example: 1536x2048 (0.75) takes this branch, 1080x2520 (about 0.43) takes the next
            // one, and 1080x1920 (exactly 0.5625) takes neither. rimNodes must have at least four
            // entries.
            if (UITool.RealAspect > 9f / 16f)
            {
                float offset = UITool.GetScreenFitOffset().x;
                for (int i = INDEX_LEFT; i <= INDEX_RIGHT; i++)
                {
                    rimNodes[i].gameObject.SetActive(true);
                    Vector2 sizeDelta = rimNodes[i].sizeDelta;
                    sizeDelta.x = offset;
                    if (i == INDEX_LEFT)
                    {
                        //精度问题有一像素差距，向上补足（开发平台发现此问题）
                        sizeDelta.x = Mathf.Ceil(sizeDelta.x + 1);
                    }
                    rimNodes[i].sizeDelta = sizeDelta;
                }
            }
            else if (UITool.RealAspect < (9f / 20f))
            {
                float offset = UITool.GetScreenFitOffset().y;
                for (int i = INDEX_TOP; i <= INDEX_BOTTOM; i++)
                {
                    rimNodes[i].gameObject.SetActive(true);
                    Vector2 sizeDelta = rimNodes[i].sizeDelta;
                    sizeDelta.y = offset;
                    rimNodes[i].sizeDelta = sizeDelta;
                }
            }
            
            return base.InitTransform();
        }

    }
}
