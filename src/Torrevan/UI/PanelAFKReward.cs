/*
 * Panel for the AFK reward. It shows the stage name, the reward gold text and the AFK duration
 * from the AFKData singleton, and offers a normal or a double reward. Each button writes its
 * choice into AFKData.rewardState, closes the panel and plays a gold animation starting at that
 * button. LateUpdate rereads AFKData every frame and refreshes while isDirty is set, and
 * UpdateInfo clears the flag, so each change causes one refresh.
 */
using Torrevan.ECS;
using Fenleno.Utils;

namespace Torrevan.UI
{
    public class PanelAFKReward : PanelBase
    {
        public UnityEngine.UI.Text stageText;
        public UnityEngine.UI.Text rewardDescText1;
        public UnityEngine.UI.Text rewardContentText;
        public UnityEngine.UI.Text rewardDescText2;
        public UnityEngine.UI.Text afkDurationText;
        public UnityEngine.UI.Text getButtonText;
        public UnityEngine.UI.Text getDoubleButtonText;
        
        public override void OnLanguageChange()
        {
            base.OnLanguageChange();
            
            panelBackground.SetTitle(TorrevanWorld.cfgData.GetTip(Data.Config.TipType.AfkRewardTitle));
            rewardDescText1.text = TorrevanWorld.cfgData.GetTip(Data.Config.TipType.AfkRewardDesc1);
            rewardDescText2.text = TorrevanWorld.cfgData.GetTip(Data.Config.TipType.AfkRewardDesc2);
            getButtonText.text = TorrevanWorld.cfgData.GetTip(Data.Config.TipType.GetAfkReward);
            getDoubleButtonText.text = TorrevanWorld.cfgData.GetTip(Data.Config.TipType.GetDoubleAfkReward);
        }

        protected override bool InitTransform()
        {
            base.InitTransform();
            // Passing null removes every listener on the shutter and close buttons after the base
            // setup, so the background buttons do nothing and the panel is left through a reward
            // button.
            panelBackground.SetOnCloseBtnClick(null);
            return true;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            UpdateInfo();
        }

        private void UpdateInfo()
        {
            var afkData = TorrevanWorld.GetSingleton<AFKData>();
            rewardContentText.text = afkData.rewardGoldCount;
            afkDurationText.text = string.Format(TorrevanWorld.cfgData.GetTip(Data.Config.TipType.AfkDuration), UITool.GetLeftTimeString(afkData.duration, true, false));

            var stageData = TorrevanWorld.GetSingleton<StageData>();
            var stageInfoCfgData = TorrevanWorld.cfgData.GetStageInfoCfgData(TorrevanWorld.themeType, stageData.id);
            stageText.text = TorrevanWorld.cfgData.GetItemString(stageInfoCfgData.NameKey);

            // The cleared flag is written back with SetSingleton; without this, LateUpdate would
            // refresh again every frame.
            if (afkData.isDirty)
            {
                afkData.isDirty = false;
                TorrevanWorld.SetSingleton<AFKData>(afkData);
            }
        }

        public void OnGetNormalRewardBtnClick()
        {
            var afkData = TorrevanWorld.GetSingleton<AFKData>();
            // Only the choice is recorded in AFKData; this panel grants no gold itself.
            afkData.rewardState = AFKData.RewardState.GetNormal;
            TorrevanWorld.SetSingleton<AFKData>(afkData);

            CloseWithAnimation();

            // The button's world position is converted with the canvas camera and passed as a
            // canvas position; a percentage of 1 shows every coin and a delay of 0 starts at once.
            GoldAnim.Instance.PlayGoldAnimWithUIPosition(Singleton<UIMgr>.Instance.ConvertWorldToCanvasPosition(getButtonText.transform.position, Singleton<UIMgr>.Instance.canvasCamera), new GoldAnimData()
            {
                goldCountPercentage = 1,
                delay = 0,
                entity = Unity.Entities.Entity.Null,
            });
        }

        public void OnGetDoubleRewardBtnClick()
        {
            var afkData = TorrevanWorld.GetSingleton<AFKData>();
            afkData.rewardState = AFKData.RewardState.GetDouble;
            TorrevanWorld.SetSingleton<AFKData>(afkData);

            CloseWithAnimation();

            // Same as the normal reward, but the animation starts from the double-reward button.
            GoldAnim.Instance.PlayGoldAnimWithUIPosition(Singleton<UIMgr>.Instance.ConvertWorldToCanvasPosition(getDoubleButtonText.transform.position, Singleton<UIMgr>.Instance.canvasCamera), new GoldAnimData()
            {
                goldCountPercentage = 1,
                delay = 0,
                entity = Unity.Entities.Entity.Null,
            });
        }

        /// <summary>
        /// Polling AFKData here picks up changes made while the panel is open.
        /// </summary>
        private void LateUpdate()
        {
            var afkData = TorrevanWorld.GetSingleton<AFKData>();

            if (afkData.isDirty)
            {
                UpdateInfo();
            }
        }
    }
}
