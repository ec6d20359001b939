/*
 * Places an obstacle's sticker at its cell and keeps it upright.
 */
using Torrevan.ECS;
using UnityEngine;

namespace Torrevan.Display
{
    /// <summary>
    /// 障碍物
    /// </summary>
    public class ObstacleDisplayer : DisplayerBase
    {
        public Sticker sticker;

        public override void InitWorld(TorrevanWorld world)
        {
            base.InitWorld(world);

            InitSticker(ref sticker);
        }
        
        public override void UpdateDisplay()
        {
            CellPosData cellPosData = torrevanWorld.entityManager.GetComponentData<CellPosData>(entity);
            // Uses the integer cell Position rather than Center, converted to a Vector2 for the
            // grid.
            Unity.Mathematics.int2 p = cellPosData.Position;
            Vector2 stickPos = torrevanWorld.grid.NormalizedPositionToStickPosition(new Vector2(p.x, p.y));
            sticker.SetPosition(stickPos);
            sticker.SetRotation(Vector2.up);

            base.UpdateDisplay();
        }
    }
}
