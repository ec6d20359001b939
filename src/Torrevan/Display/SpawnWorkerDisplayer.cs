/*
 * Each late frame while the world plays, copies the entity's first multi-timer and its
 * BaseFieldData worker supply level onto the scene. The timer node is shown only while that timer
 * is enabled, and its text and a shader arc show the time left. The level text is rewritten only
 * when the supply level changes.
 */
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Torrevan.UI;
using TMPro;
using Unity.Entities;
using UnityEngine;

namespace Torrevan.Display
{
    public class SpawnWorkerDisplayer : DisplayerBase
    {
        public SpriteRenderer spriteRendererCountdown;
        public TextMesh level;

        // 倒计时区域节点, 承载旋转组件
        public GameObject timerNode;
        public TextMeshPro timerText;

        private int workerLevel = 0;
        private int lastLeftSeconds = 0;
        private static readonly int shaderPropertyArc = Shader.PropertyToID("_Arc2");

        private void LateUpdate()
        {
            if (!IsWorldPlaying())
            {
                return;
            }

            DynamicBuffer<MultiTimerData> multiTimerDatas = torrevanWorld.entityManager.GetBuffer<MultiTimerData>(entity);
            // Only the timer at index 0 of the buffer is shown.
            MultiTimerData timerData = multiTimerDatas[0];
            timerNode.gameObject.SetActive(timerData.enabled);
            if (timerNode.gameObject.activeSelf)
            {
                // Rounding up and caching the whole seconds means the time string is rebuilt once
                // per second, not every frame; for example, 4.2 and 4.9 both show 5.
                int leftSeconds = Mathf.CeilToInt(timerData.LeftSeconds);
                if (lastLeftSeconds != leftSeconds)
                {
                    lastLeftSeconds = leftSeconds;
                    timerText.text = UITool.GetLeftTimeString(leftSeconds, false, true);
                }
                float process = timerData.elapsed / timerData.duration;
                // The arc shrinks as the timer runs: a quarter elapsed gives (1 - 0.25) * 360 =
                // 270.
                spriteRendererCountdown.material.SetFloat(shaderPropertyArc, (1f - process) * 360f);
            }

            // 工人等级变化
            BaseFieldData data = torrevanWorld.entityManager.GetComponentData<BaseFieldData>(entity);
            // Starts at 0, so a supply level of 0 never writes the text.
            if (data.PeriodSpawnWorkerSupplyLevel != workerLevel)
            {
                workerLevel = data.PeriodSpawnWorkerSupplyLevel;
                level.text = workerLevel.ToString();
            }
        }
    }
}
