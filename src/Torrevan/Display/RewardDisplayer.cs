/*
 * Shows a reward entity on the planet grid. The grid element is found if it is unassigned, bound
 * to this displayer on init, and on each display refresh snapped to its cell with its sticker
 * facing up. Currency rewards show their count as text. A gold sprite spins every frame, and a
 * click moves an idle reward to the Open state.
 */
using Torrevan.ECS;
using TMPro;
using Unity.Entities;
using UnityEngine;
namespace Torrevan.Display
{
    [RequireComponent(typeof(PlanetGridElement))]
    public class RewardDisplayer : DisplayerBase
    {
        public PlanetGridElement gridElement;
        public Transform goldSprite;
        public float speed;
        public Animator animator;
        public TextMeshPro textMeshPro;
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
            RewardData data = torrevanWorld.entityManager.GetComponentData<RewardData>(entity);
            // Only currency rewards write their count; for other item types the text keeps
            // whatever it already shows.
            if (data.itemType == Data.Enum.ItemType.Currency)
            {
                textMeshPro.text = data.count.ToString();
            }

        }
        private void Update()
        {
            if (goldSprite != null)
            {
                // Spins about the world up axis at speed degrees per second, so the rate does not
                // depend on frame rate.
                goldSprite.transform.Rotate(Vector3.up, speed * Time.deltaTime);
            }
        }
        void OnClick()
        {
            // The component is read, changed and written back because GetComponentData returns a
            // copy; clicking a reward that is not Idle does nothing.
            RewardData data = torrevanWorld.entityManager.GetComponentData<RewardData>(entity);
            if (data.state == RewardData.State.Idle)
            {
                // 可以领取
                data.state = RewardData.State.Open;
                torrevanWorld.entityManager.SetComponentData(entity, data);
            }
        }
    }
}
