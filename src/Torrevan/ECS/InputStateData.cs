/*
 * Component holding pointer-input flags, with derived checks for whether the player is idle, can
 * start a drag or can scroll. Reset clears dragging and clicking but leaves isGuiding unchanged.
 */
using Unity.Entities;
using UnityEngine;

namespace Torrevan.ECS
{
    public struct InputStateData : IComponentData
    {
        public bool isDragging;
        public bool isClicking;
        public bool isGuiding;

        public bool IsIdle => !isDragging && !isClicking;

        public bool IsCanStartDrag => !isDragging;
        
        public bool IsScrollable => !isDragging && !isGuiding;

        public void Reset()
        {
            isDragging = false;
            isClicking = false;
        }
    }
}
