/*
 * Flag overlay for a cell with three parts that callers drive separately: an arrow turned to face
 * a direction, a mergeable marker, and the flag itself. Each part is shown or hidden by toggling
 * its node.
 */
using UnityEngine;

namespace Torrevan.Display
{
    /// <summary>
    /// 格子上的旗子. <see cref="CellDisplayer"/>是渲染格子的总类, 而<see cref="FlagDisplayer"/>是被挂在一个<see cref="Cell"/>上的.
    /// </summary>
    public class FlagDisplayer : CellDisplayer
    {
        public Transform arrow;
        public GameObject mergeableNode;
        public GameObject flagNode;

        public void SetArrowRotation(Vector2 forward)
        {
            arrow.localRotation = GetQuaternionByForward(forward);
        }
        
        public void SetMergeable(bool mergeable)
        {
            mergeableNode.SetActive(mergeable);
        }

        public void SetFlagVisible(bool isVisible)
        {
            flagNode.SetActive(isVisible);
        }
    }
}
