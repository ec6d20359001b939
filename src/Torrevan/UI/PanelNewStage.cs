/*
 * Shows the current stage's name as an animated banner and reports to PassStageSystem when the
 * banner closes. OnLanguageChange resolves the name from the StageData singleton, the active theme
 * and the stage info config. OnEnter refreshes that text and restarts the animator.
 */
using Torrevan.Data.Config;
using Torrevan.ECS;
using UnityEngine;
using UnityEngine.UI;
using Fenleno.Utils;
using Torrevan.Audio;
using Torrevan.Data.Enum;

namespace Torrevan.UI
{
    public class PanelNewStage : PanelBase
    {
        public Text stageText;
        public Animator animator;

        public override void OnLanguageChange()
        {
            var stageData = TorrevanWorld.GetSingleton<StageData>();
            StageInfoCfgData stageInfoCfgData = TorrevanWorld.cfgData.GetStageInfoCfgData(TorrevanWorld.themeType, stageData.id);
            stageText.text = TorrevanWorld.cfgData.GetItemString(stageInfoCfgData.NameKey);
        }

        public override void OnEnter()
        {
            base.OnEnter();
            OnLanguageChange();
            animator.Play(0, -1, 0);
            // Update(0) evaluates the animator with zero time, so the restarted pose is applied at
            // once instead of on the next frame.
            animator.Update(0);
        }

        public override void Close(bool isAnim)
        {
            // The pass-stage system is notified before the base close runs, on both the animated
            // and the instant close path.
            TorrevanWorld.world.GetExistingSystem<PassStageSystem>().OnCurrentPassStageAnimFinish();
            base.Close(isAnim);
        }
    }
}
