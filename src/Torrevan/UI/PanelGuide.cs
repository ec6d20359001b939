/*
 * Shows a bouncing arrow for one spawn guide entry and closes the panel once the ECS buffer
 * reports a guide of the same type as triggered. Init stores the guide data, moves the panel under
 * the game canvas node, hides the text bubble and calls RefreshGuide. RefreshGuide places the
 * arrow, turning a world position (or the current position of the guide's entity displayer) into
 * canvas space, and restarts a looping yoyo tween. Each LateUpdate reads the InputStateData
 * singleton. While the player drags, the arrow is hidden and pending refreshes are cancelled, and
 * when the drag ends RefreshGuide runs again 0.2 s later.
 */
using DG.Tweening;
using Torrevan.Data.Enum;
using UnityEngine;
using UnityEngine.UI;
using Unity.Entities;
using Unity.Transforms;
using Fenleno.Utils;
using Torrevan.Data.Config;
using Torrevan.ECS;
using Torrevan.Audio;

namespace Torrevan.UI
{
    public class PanelGuide : PanelBase
    {
        /// <summary>
        /// 箭头指示物
        /// </summary>
        public Transform arrow;

        /// <summary>
        /// 提示文本
        /// </summary>
        public Text tipStr;

        /// <summary>
        /// 相对与标志物位置的偏移变量
        /// </summary>
        public float offsetY;

        /// <summary>
        /// 相对与标志物位置的偏移变量
        /// </summary>
        public float offsetX;

        /// <summary>
        /// 当前指引数据
        /// </summary>
        SpawnGuideData spawnGuideData;

        /// <summary>
        /// 每次变更指引目标都要改变动画状态，动画目标改变仍然持续播放上个动画，需要Kill
        /// </summary>
        Tweener tweener;

        /// <summary>
        /// Text bubble, hidden by Init and shown again only for the MiningGuide and
        /// WorkerSynthesisGuide types.
        /// </summary>
        public GameObject content;

        /// <summary>
        /// Filled from the config tip table for the two guide types that show the bubble.
        /// </summary>
        public Text guideText;

        /// <summary>
        /// 拖拽状态
        /// </summary>
        public bool isDrag;

        /// <summary>
        /// 初始化箭头，根据指引类型显示不同的图标和位置
        /// </summary>
        /// <param name="data"></param>
        public void Init(SpawnGuideData data)
        {
            // SpawnGuideData is a dynamic-buffer element and so a struct, which makes this a copy.
            // Later writes to arrowPosition change only the panel's copy, never the buffer entry.
            // Init has to run before the first RefreshGuide or LateUpdate because both read this
            // field.
            spawnGuideData = data;
            // The panel is moved under the "P_GSGame" child of the UI canvas before the arrow is
            // positioned.
            transform.SetParent(UIMgr.Instance.GetCanvas().transform.Find("P_GSGame"));

            content.SetActive(false);
            RefreshGuide();
        }

        public void LateUpdate()
        {
            
            var spawnGuideDataList = TorrevanWorld.entityManager.GetBuffer<SpawnGuideData>(TorrevanWorld.singletonEntity);
            // The singleton comes back as a copy, so changes to isGuiding take effect only through
            // SetSingleton.
            InputStateData inputStateData = TorrevanWorld.GetSingleton<InputStateData>();
            if (inputStateData.isDragging)
            {
                // isDrag remembers that a drag was seen, so the frame where dragging stops is
                // detected once and schedules exactly one delayed refresh.
                isDrag = true;
                arrow.gameObject.SetActive(false);
                // Cancelling stops a refresh scheduled at the end of an earlier drag from showing
                // the arrow again in the middle of a new drag.
                CancelInvoke(nameof(RefreshGuide));
            }
            else if (isDrag)
            {
                isDrag = false;
                // After the 0.2 s pause, RefreshGuide shows the arrow again and re-reads the
                // entity position, which may have moved during the drag.
                Invoke(nameof(RefreshGuide), 0.2f);
            }
            
            // isGuiding is set to true again every frame for as long as the panel runs LateUpdate.
            inputStateData.isGuiding = true;
            TorrevanWorld.SetSingleton(inputStateData);

            //指引已触发时关闭
            for (int i = 0; i < spawnGuideDataList.Length; i++)
            {
                // Entries are matched by guideType only, so any Triggered entry of the same type
                // closes this panel, and the loop stops at the first match.
                if (spawnGuideDataList[i].guideType == spawnGuideData.guideType &&
                    spawnGuideDataList[i].state == SpawnGuideData.State.Triggered)
                {
                    inputStateData.isGuiding = false;
                    TorrevanWorld.SetSingleton(inputStateData);

                    CloseWithAnimation();
                    break;
                }
            }
        }

        /// <summary>
        /// 调整指引位置，配置文件中存储的偏移值为指针末端，每个动画应该注意适当调整offset位置
        /// </summary>
        public void RefreshGuide()
        {
            // A world guide keeps its world position in spawnGuideData, so each refresh converts it once.
            Vector3 arrowPosition = spawnGuideData.arrowPosition;
            // A UI-position guide skips the conversion, and its stored value is used as-is by the
            // cases below.
            if (!spawnGuideData.isUIPosition)
            {
                // When an entity is attached and has a displayer, the displayer's current world
                // position replaces the stored one, so the arrow follows an entity that has moved.
                // Without a displayer the last stored position is used.
                if (spawnGuideData.entity != Entity.Null)
                {
                    Display.DisplayerBase item = TorrevanWorld.entityController.GetDisplayer(spawnGuideData.entity);
                    if (item != null)
                        spawnGuideData.arrowPosition = item.CachedTransform.position;
                }
                // From here on, arrowPosition holds canvas coordinates. The arrow is placed with
                // both offsets, and any case listed below then sets the position again.
                arrowPosition = UIMgr.Instance.ConvertWorldToCanvasPosition(spawnGuideData.arrowPosition);
                arrow.localPosition = arrowPosition;
                arrow.localPosition = new Vector3(arrow.localPosition.x + offsetX, arrow.localPosition.y + offsetY, arrow.localPosition.z);
            }

            // The old tween has to be stopped first, because otherwise it keeps moving the arrow
            // around the previous target.
            tweener.Kill();
            arrow.gameObject.SetActive(true);
            switch (spawnGuideData.guideType)
            {
                // This case assigns the value as the transform's world position and then adds only
                // offsetY in local space. offsetX is not applied here.
                case GuideType.CreateWorkerGuide:
                    arrow.position = arrowPosition;
                    arrow.localPosition = new Vector3(arrow.localPosition.x, arrow.localPosition.y + offsetY, arrow.localPosition.z);
                    // A loop count of -1 repeats forever, and Yoyo moves the arrow 50 units down
                    // over 1 s and back. For example, a local y of 200 swings between 200 and 150.
                    tweener = arrow.DOLocalMoveY(arrow.localPosition.y - 50, 1).SetLoops(-1, LoopType.Yoyo);
                    break;
                case GuideType.OpenSupplyGuide:
                    arrow.localPosition = arrowPosition;
                    arrow.localPosition = new Vector3(arrow.localPosition.x + offsetX, arrow.localPosition.y + offsetY, arrow.localPosition.z);
                    tweener = arrow.DOLocalMoveY(arrow.localPosition.y - 50, 1).SetLoops(-1, LoopType.Yoyo);
                    break;
                case GuideType.MiningGuide:
                    // Shows the bubble with the mining tip text and applies both offsets.
                    content.SetActive(true);
                    guideText.text = TorrevanWorld.cfgData.GetTip(TipType.MiningGuideText);
                    arrow.localPosition = arrowPosition;
                    arrow.localPosition = new Vector3(arrow.localPosition.x + offsetX, arrow.localPosition.y + offsetY, arrow.localPosition.z);
                    tweener = arrow.DOLocalMoveY(arrow.localPosition.y - 50, 1).SetLoops(-1, LoopType.Yoyo);
                    break;
                case GuideType.WorkerSynthesisGuide:
                    content.SetActive(true);
                    guideText.text = TorrevanWorld.cfgData.GetTip(TipType.WorkerSynthesisGuideText);
                    arrow.localPosition = arrowPosition;
                    // Like the mining case, but offsetX is left out.
                    arrow.localPosition = new Vector3(arrow.localPosition.x, arrow.localPosition.y + offsetY, arrow.localPosition.z);
                    tweener = arrow.DOLocalMoveY(arrow.localPosition.y - 50, 1).SetLoops(-1, LoopType.Yoyo);
                    break;
                // Any other guide type shows the arrow where it was placed above, with no tween.
                default:
                    break;
            }

        }
    }
}
