/*
 * Places an unload point entity on the planet grid. The grid element is found if it is unassigned,
 * bound to this displayer on init, and on each display refresh snapped to its cell with its
 * sticker facing up.
 */
using Torrevan.ECS;
using Unity.Entities;
using Unity.Mathematics;

namespace Torrevan.Display
{
    using UnityEngine;
    [RequireComponent(typeof(PlanetGridElement))]
    public class UnloadPointDisplayer : DisplayerBase
    {
        public PlanetGridElement gridElement;

        private void Awake()
        {
            if (gridElement == null)
            {
                gridElement = GetComponent<PlanetGridElement>();
            }
        }
        public override void InitEntity(Entity entity)
        {
            base.InitEntity(entity);
            gridElement.Init(this);
        }

        public override void UpdateDisplay()
        {
            gridElement.UpdateCell(true);
            gridElement.sticker.SetRotation(Vector2.up);
        }
    }
}
