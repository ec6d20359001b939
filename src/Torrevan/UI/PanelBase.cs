/*
 * Runs the shared lifecycle for UI panels. Open and Close drive a small state machine (isOpening,
 * isOpened, isClosing, isClosed) that activates or deactivates the object and can start DOTween
 * fade and scale tweens. A finished close runs the callback set through SetCloseCallback. Panels
 * stacked above this one report in through OnUpperPanelOpen and OnUpperPanelClose, which keep a
 * count of covering panels for each background type. An opaque cover turns rendering off, a
 * transparent cover fades out the shutter image, and both are undone as the counts drop back. Each
 * Open first clears this stacking state, and virtual hooks let subclasses handle network results,
 * canvas moves and asset release.
 */
using System.Collections.Generic;
using DG.Tweening;
using Jagapippi.AutoScreen;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Torrevan.UI
{
    public class PanelBase : UiItemBase
    {
        /// <summary>
        /// Decides how this panel reacts to panels above it and how it is counted when it covers
        /// another panel. Null opts out both ways: a Null panel ignores covers, and a Null panel
        /// above others is never counted.
        /// </summary>
        public enum BgType
        {
            /// <summary>
            /// 什么都没有
            /// </summary>
            Null = 0,
            
            /// <summary>
            /// 半透明
            /// </summary>
            Transparent = 1,
            
            /// <summary>
            /// 不透明，植入到其背景中
            /// </summary>
            Opaque = 2,
        }

        /// <summary>
        /// Tween length in seconds. RunOpenAnimation sets it to 0.2 on every animated open, and the
        /// shutter fade in OnUpperPanelOpen uses whatever value it holds at that moment.
        /// </summary>
        public float animDuration = 0.3f;
        /// <summary>
        /// Start scale for the pop-in: the scale node begins at one tenth of its size and tweens up
        /// to 1.
        /// </summary>
        private readonly Vector3 animNodeLocalScale = Vector3.one * 0.1f;

        /// <summary>
        /// 弹板渐入渐出的动画，如果是展示性弹板则设置为false，展示性弹板是指实例化后立即展示，不用考虑后续的数据刷新
        /// </summary>
        private bool isAnimate = true;
        
        public SafeArea safeArea;
        public BgType bgType = BgType.Transparent;
        public int layerIndex;
        /// <summary>
        /// Open is ignored while isOpening or isOpened is set, and Close is ignored while isClosing
        /// is set or the object is inactive. While isClosed is still true, OnOpenFinish will not
        /// mark the panel opened.
        /// </summary>
        protected bool isClosing;
        private bool isOpening;
        public bool isOpened;
        public bool isClosed;
        public bool isDestroyWhenRemoved;

        /// <summary>
        /// Runs at the very end of OnCloseFinish, after the object is deactivated. It stays set
        /// across openings and is not cleared after use.
        /// </summary>
        private CallBack closeCallback;

        public bool isAdjustSortingOrder = true;
        public Vector2Int sortingOrderRange = new Vector2Int(0, -1);
        public int usedSortingOrderCount = 1;

        /// <summary>
        /// 缩放动画节点
        /// </summary>
        public Transform scaleAnimNode;
        /// <summary>
        /// 淡入淡出动画节点
        /// </summary>
        public CanvasGroup alphaAnimNode;
        /// <summary>
        /// 淡入淡出动画节点 - 内容
        /// </summary>
        public CanvasGroup alphaContentAnimNode;

        /// <summary>
        /// 界面的背景控制器
        /// </summary>
        public PanelBackground panelBackground;

        public Image shutterImage;

        private Canvas canvas;
        
        #region 多个弹板共存层级管理
        
        [Tooltip("弹板上需要动态处理层级的粒子特效")]
        public List<ParticleSystem> particleList;
        [Tooltip("弹板上需要动态处理层级的Canvas")]
        public List<Canvas> canvasList;
        /// <summary>
        /// Number of open panels above this one, by their background type. OnUpperPanelOpen
        /// increments these, OnUpperPanelClose decrements them, and ResetUpperPanel sets them to
        /// zero.
        /// </summary>
        private int upperPanelTransparentRetainCount; // 上层的透明弹板数量
        private int upperPanelOpaqueRetainCount; // 上层的不透明弹板数量
        private bool isHideByOpaquePanel; // 是否正在被不透明弹板隐藏
        private bool isTransparentBgFadeOut; // 是否开始做透明背景恢复的动画
        
        #endregion

        private void Awake()
        {
            if (safeArea)
            {
                safeArea.UpdateRect();
            }

            // Cached for Close, which raises its sorting order. If there is no Canvas the field
            // stays null and Close skips that step.
            canvas = GetComponent<Canvas>();
        }

        protected override bool InitTransform()
        {
            if (panelBackground)
            {
                // The background's close button always closes with animation.
                panelBackground.SetOnCloseBtnClick(CloseWithAnimation);
            }
            return base.InitTransform();
        }

        public virtual void Open(bool isAnim = true)
        { 
            // A second Open while the panel is opening or already open does nothing.
            if (isOpening || isOpened)
            {
                return;
            }

            isAnimate = isAnim;
            // Must be cleared before the open path runs, or OnOpenFinish would leave isOpened
            // false.
            isClosed = false;
            // Drops covering state from an earlier session and turns rendering back on. A panel
            // last hidden by an opaque panel therefore reopens visible.
            ResetUpperPanel();

            SetActive(true);
            if (isAnimate)
            {
                RunOpenAnimation();
            }
            else
            {
                OnOpenFinish();
            }
        }

        /// <summary>
        /// 播放打开的动画
        /// </summary>
        public virtual void RunOpenAnimation()
        {
            isOpening = true;
            animDuration = 0.2f;
            
            if (alphaAnimNode)
            {
                // Alpha is forced to the start value first, so each open fades from zero no matter
                // where an earlier tween stopped.
                alphaAnimNode.alpha = 0;
                alphaAnimNode.DOFade(1f, animDuration);
            }
            
            if (alphaContentAnimNode)
            {
                alphaContentAnimNode.alpha = 0.5f;
                alphaContentAnimNode.DOFade(1f, animDuration);
            }

            if (scaleAnimNode != null)
            {
                scaleAnimNode.localScale = animNodeLocalScale;
                // InOutBack overshoots past scale 1 before it settles. Auto-kill frees the tween
                // once it completes.
                var scaleTween = scaleAnimNode.DOScale(new Vector3(1, 1, 1), animDuration).SetEase(Ease.InOutBack);
                scaleTween.SetAutoKill(true);
                scaleTween.Play();
            }

            // Called right after the tweens start, not when they finish, so the panel already
            // counts as opened while they play.
            OnOpenFinish();
            
            if (panelBackground)
            {
                panelBackground.RunOpenAnimation();
            }
        }

        public virtual void OnOpenFinish()
        {
            if (isClosed)
            {
                // 动画已经执行完成
                isOpening = false;
                return;
            }
            
            isOpened = true;
            isOpening = false;
        }

        public void SetCloseCallback(CallBack callBack)
        {
            this.closeCallback = callBack;
        }

        public void CloseWithAnimation()
        {
            Close(true);
        }
        
        public void CloseWithoutAnimation()
        {
            Close(false);
        }

        public virtual void Close(bool isAnim = true)
        {
            // Repeated close requests, such as double clicks on a close button, have no effect
            // once a close has begun or the panel is hidden.
            if (isClosing || !IsActive)
            {
                return;
            }

            isAnimate = isAnim;
            
            if (canvas != null)
            {
                // 把Canvas的SortingOrder调到较高层，避免界面关闭时被较低Canvas影响遮挡
                canvas.sortingOrder = 100;
            }

            if (isAnimate)
            {
                // 进入关闭动画
                RunCloseAnimation();
            }
            else
            {
                // 直接执行结束关闭流程
                OnCloseFinish();
            }
        }

        public virtual void RunCloseAnimation()
        {
            isClosing = true;
            // Sets isClosing and then completes the close in the same call, which clears the flag
            // again.
            OnCloseFinish();
        }

        /// <summary>
        /// 关闭界面完成
        /// </summary>
        public virtual void OnCloseFinish()
        {
            // Flags are reset and the object is deactivated before the callback runs. A callback
            // that inspects or reopens the panel therefore finds it fully closed.
            isOpened = false;
            isClosing = false;
            isClosed = true;
            SetActive(false);
            closeCallback?.Invoke();
        }

        public virtual void DestroyAndReleaseAssets()
        {
            Debug.LogError("DestroyAndReleaseAssets : " + this);
        }

        public override void OnEnter()
        {
            RefreshDynamicSortingItemSortingOrder();
            base.OnEnter();
        }

        public virtual void Destroy()
        {
            if (gameObject)
            {
                // Unity's Object.Destroy takes effect at the end of the current frame, not
                // immediately.
                Object.Destroy(gameObject);
            }
        }

        public virtual void ReleaseAsset()
        {
            // The prefab path comes from the runtime type, so a subclass releases its own prefab.
            // Unity is then asked to unload assets that are no longer referenced.
            ResMgr.Instance.ReleaseAsset(UIMgr.GetPrefabPathByType(GetType()));
            Resources.UnloadUnusedAssets();
        }

        public virtual void OnBeforeMoveToSwitchSceneCanvasNode()
        {
        }

        public virtual void OnMoveToSwitchSceneCanvasNode(bool isSwitchSceneCanvasNode, Transform parent)
        {
            // worldPositionStays is false, so the panel keeps its local layout values under the
            // new parent.
            transform.SetParent(parent, false);
        }

        public virtual void OnMoveToSwitchSceneCanvasNode()
        {
        }

        /// <summary>
        /// 处理 Network 请求的结果，返回true则不再往下层传递
        /// </summary>
        public virtual bool HandleResponse(Fenleno.Network.NetResponse response)
        {
            // Returning false lets the response pass on to the panels below.
            return false;
        }

        public virtual bool HandleNetError(Fenleno.Network.NetError error)
        {
            return false;
        }
        
        public virtual bool CreateHighLightRect()
        {
            return false;
        }

        /// <summary>
        /// 打开上层弹板
        /// </summary>
        public virtual void OnUpperPanelOpen(PanelBase upperPanel)
        {
            // Guard clause: closed or closing panels, and panels with a Null background, skip all
            // of the covering logic below.
            if (isClosed || isClosing || bgType == BgType.Null)
            {
                // 已关闭、关闭动画中或无背景，不走下面的遮挡逻辑
                return;
            }

            if (panelBackground)
            {
                panelBackground.OnUpperPanelOpen(upperPanel);
            }

            // Only Transparent and Opaque upper panels are counted. A Null-background panel
            // returns here, but the background controller has already been told about it.
            switch (upperPanel.bgType)
            {
                case BgType.Transparent:
                    upperPanelTransparentRetainCount++;
                    break;
                case BgType.Opaque:
                    upperPanelOpaqueRetainCount++;
                    break;
                default:
                    return;
            }

            // An opaque cover wins: while any opaque panel is counted, the transparent branch is
            // skipped. The flag stops a second opaque panel from hiding again. Example: two opaque
            // panels open give a count of 2 and one hide. The first close brings the count to 1,
            // and the panel reappears only when the second close brings it to 0.
            if (upperPanelOpaqueRetainCount > 0 && !isHideByOpaquePanel)
            {
                // 如果有不透明弹板覆盖，直接隐藏自己
                isHideByOpaquePanel = true;
                SetRenderEnabled(false);
            }
            else if (upperPanelTransparentRetainCount > 0 &&
                     bgType == BgType.Transparent && !isTransparentBgFadeOut)
            {
                // 遮挡本界面的并且是透明窗体，淡出半透明背景
                isTransparentBgFadeOut = true;
                if (shutterImage && shutterImage.gameObject.activeSelf)
                {
                    // Stops any tween still running on the image, so only the fade to zero starts
                    // here. The image is deactivated only after it has fully faded.
                    DOTween.Kill(shutterImage);
                    shutterImage.DOFade(0, animDuration).onComplete = delegate
                    {
                        shutterImage.gameObject.SetActive(false);
                    };
                }
            }
        }

        /// <summary>
        /// 界面关闭，检测恢复窗体设置
        /// </summary>
        public virtual void OnUpperPanelClose(PanelBase upperPanel)
        {
            if (isClosed || isClosing || bgType == BgType.Null)
            {
                // 已关闭、关闭动画中或无背景，不走下面的遮挡逻辑
                return;
            }
            
            if (panelBackground)
            {
                panelBackground.OnUpperPanelClose(upperPanel);
            }

            switch (upperPanel.bgType)
            {
                case BgType.Transparent:
                    upperPanelTransparentRetainCount--;
                    break;
                case BgType.Opaque:
                    upperPanelOpaqueRetainCount--;
                    break;
                default:
                    return;
            }

            // Unlike the open side, the two checks run independently here. Closing the last opaque
            // panel can therefore also restore the transparent background in the same call.
            if (upperPanelOpaqueRetainCount <= 0 && isHideByOpaquePanel)
            {
                // 不再有不透明弹板覆盖，恢复显示自己
                isHideByOpaquePanel = false;
                SetRenderEnabled(true);
            }

            if (upperPanelTransparentRetainCount <= 0 &&
                bgType == BgType.Transparent && isTransparentBgFadeOut)
            {
                ResetTransparentBg();
            }
        }

        private void ResetTransparentBg()
        {
            // Restores the shutter at once, with no fade. Killing the tweens also stops a pending
            // fade-out whose completion would deactivate the image again. Alpha is set back to 1.
            isTransparentBgFadeOut = false;
            if (shutterImage)
            {
                shutterImage.gameObject.SetActive(true);
                DOTween.Kill(shutterImage);
                Color c = shutterImage.color;
                c.a = 1;
                shutterImage.color = c;
            }
        }
        
        private void ResetUpperPanel()
        {
            if (panelBackground)
            {
                panelBackground.ResetUpperPanel();
            }

            upperPanelTransparentRetainCount = 0;
            upperPanelOpaqueRetainCount = 0;
            isHideByOpaquePanel = false;
            ResetTransparentBg();
            SetRenderEnabled(true);
        }

        /// <summary>
        /// 刷新临时加入Array的排序号
        /// </summary>
        private void RefreshDynamicSortingItemSortingOrder()
        {
        }
    }
}
