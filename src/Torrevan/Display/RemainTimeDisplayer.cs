/*
 * Shows a health arc, a countdown and a level for an entity. GetRemainTime shows the arc only
 * while RemainTimeData.beAttacked is set. It builds a text from the int4 time only when the value
 * differs from the last one seen. UpdateDisplay copies a non-null result to whichever text
 * components exist, so a null leaves the text unchanged. The host displayers call SetParent before
 * InitEntity, which positions the element relative to that parent.
 */
using UnityEngine;
using Torrevan.ECS;
using Torrevan.Data;
using Torrevan.Data.Config;
using Unity.Entities;
using TMPro;

namespace Torrevan.Display
{
    /// <summary>
    /// 剩余时间或者倒计时
    /// </summary>
    public class RemainTimeDisplayer : DisplayerBase
    {
        public GameObject visibleNode;
        public TextMesh text;
        public TMP_Text tmpText;
        public SpriteRenderer spriteRendererParent;
        public SpriteRenderer spriteRendererHealth;
        public float offset;

        private string str;
        /// <summary>
        /// Last time value turned into text. Only a change produces a new string.
        /// </summary>
        private Unity.Mathematics.int4 time;
        private bool isRefreshTime;
        
        private static readonly int shaderPropertyArc = Shader.PropertyToID("_Arc1");

        public TextMesh levelText;
        public GameObject levelBGImage;
        
        public void SetParent(Transform parent)
        {
            transform.SetParent(parent, false);
        }
        
        public override void InitEntity(Entity entity)
        {
            base.InitEntity(entity);
            
            Transform trans = transform;
            Transform parent = trans.parent;
            // Requires a parent. The offset moves it along the parent's up axis.
            trans.position = parent.position + parent.up * offset;
            // Hidden until an attack is seen.
            visibleNode.gameObject.SetActive(false);
        }

        public override void UpdateDisplay()
        {
            if (!IsWorldPlaying())
            {
                return;
            }
            
            str = GetRemainTime();

            if (str != null)
            {
                if (tmpText)
                {
                    tmpText.text = str;
                }
                if (text)
                {
                    text.text = str;
                }
            }
        }

        public string GetRemainTime()
        {
            isRefreshTime = false;
            var remainTimeData = torrevanWorld.entityManager.GetComponentData<RemainTimeData>(entity);
            var healthData = torrevanWorld.entityManager.GetComponentData<HealthData>(entity);
            if (remainTimeData.beAttacked)
            {
                visibleNode.SetActive(true);
                // The arc is the lost share of health in degrees: a full health of 100 and a
                // current health of 75 give 0.25 × 360 = 90.
                float arc = ((float) ((healthData.fullHealth - healthData.currentHealth) / healthData.fullHealth).ToDouble() * 360);
                spriteRendererHealth.material.SetFloat(shaderPropertyArc, arc);
                
                levelBGImage.SetActive(false);
            }
            else
            {
                visibleNode.SetActive(false);
                levelBGImage.SetActive(true);
                // When not under attack, the level background shows instead and the time is not
                // cached.
                return null;
            }
              

            if (!time.Equals(remainTimeData.time))
            {
                time = remainTimeData.time;
                isRefreshTime = true;
            }
            else
            {
                isRefreshTime = false;
            }
             
            
            if (!isRefreshTime)
            {
                return null;
            }
            
            // Units are read as days, hours, minutes and seconds. Days show with hours and hours
            // show with minutes, while minutes and seconds show alone. For example, (0, 3, 20, 5)
            // gives 3, the Hour tip, 20, then the Minute tip.
            if  (time[0] > 0)
            {
                // 999 days or more is capped to 999, with no hours.
                if (time[0] >= 999)
                {
                    return "999" + torrevanWorld.cfgData.GetTip(TipType.Day);
                }
                else
                {
                    return time[0] + torrevanWorld.cfgData.GetTip(TipType.Day) + time[1] + torrevanWorld.cfgData.GetTip(TipType.Hour);
                }
            }
            if (time[1] > 0)
            {
                return time[1] + torrevanWorld.cfgData.GetTip(TipType.Hour)  + time[2] + torrevanWorld.cfgData.GetTip(TipType.Minute);
            }
            if (time[2] > 0)
            {
                return time[2] + torrevanWorld.cfgData.GetTip(TipType.Minute);
            }
            if (time[3] > 0)
            {
                return time[3] + torrevanWorld.cfgData.GetTip(TipType.Second);
            }
            // An all-zero time yields null, so the previous text stays.
            return null;
        }

        public void UpdateLevel()
        {
            // Skipped when no level text is assigned.
            if (levelText)
            {
                levelText.text = GetLevel().ToString();
            }
        }

        public int GetLevel()
        {
            var levelData = torrevanWorld.entityManager.GetComponentData<LevelData>(entity);
            return levelData.level;
        }
    }
}
