/*
 * Buffer element for spawning a guide: its type, an arrow position, a state from Idle to
 * Triggered, a flag for UI positioning and a target entity.
 */
using Torrevan.Data.Enum;
using Unity.Entities;
using UnityEngine;

namespace Torrevan.ECS
{
    public struct SpawnGuideData : IBufferElementData
    {
        public enum State
        {
            Idle = 0,
            ReadyToOpen,
            Opened,
            Triggered,
        }
        
        public GuideType guideType;
        public Vector3 arrowPosition;
        public State state;
        public bool isUIPosition;
        public Entity entity;
    }
}
