/*
 * Shows an entity's LevelData level as text above its parent. SetParent attaches it, InitEntity
 * then offsets it along the parent's up axis, and UpdateDisplay rewrites the text only when the
 * level changes.
 */
using UnityEngine;
using Torrevan.UI;
using Torrevan.Data;
using Torrevan.ECS;
using Unity.Entities;
using Unity.Mathematics;
using Fenleno.Utils;
using Random = Unity.Mathematics.Random;

namespace Torrevan.Display
{
    public class LevelDisplayer : DisplayerBase
    {
        public TextMesh text;
        public float offset;
        public SpriteRenderer spriteRenderer;
        /// <summary>
        /// Starts at -1 so that the first SetLevelText with any other level writes the text.
        /// </summary>
        private int lastLevel = -1;

        public void SetParent(Transform parent)
        {
            Transform trans = transform;
            trans.SetParent(parent, false);
            trans.localScale = Vector3.one;

            // This sets the world position and rotation, not the local ones. InitEntity moves it
            // again afterwards.
            trans.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
        
        public override void InitEntity(Entity entity)
        {
            base.InitEntity(entity);
            
            Transform trans = transform;
            Transform parent = trans.parent;
            // Needs a parent, so SetParent must come first. For example, an offset of 0.5 puts it
            // half a unit along the parent's up axis.
            trans.position = parent.position + parent.up * offset;
        }

        public override void UpdateDisplay()
        {
            int level = GetLevel();
            SetLevelText(level);
        }

        public void SetLevelText(int level)
        {
            if (level != lastLevel)
            {
                lastLevel = level;
                text.text = level.ToString();
            }
        }

        public int GetLevel()
        {
            var levelData = torrevanWorld.entityManager.GetComponentData<LevelData>(entity);
            return levelData.level;
        }
    }
}
