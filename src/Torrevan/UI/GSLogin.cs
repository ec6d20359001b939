/*
 * Runs the login screen: it fills a version label, opens an age tip panel, and controls entry to
 * the game scene. When anti-addiction is enabled and the player is not yet authorized, a real-name
 * authorization panel opens first. Once it closes, the played time is recorded, and either the
 * anti-addiction panel is shown or the game scene loads.
 */
using Torrevan.AntiAddiction;
using Torrevan.Audio;
using Torrevan.Data.Config;
using Fenleno;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.UI
{
    public class GSLogin : PanelBase
    {
        private const string KEY_REAL_NAME_AUTH = "KEY_REAL_NAME_AUTH";
        
        public UnityEngine.UI.Text versionText;
        
        private void Awake()
        {
            // The plain application version is set first, so the label has text before the config
            // load returns.
            versionText.text = UnityEngine.Application.version;

            ConfigTool.LoadConfigAsync<ApplicationVersionCfgData>("version", (ApplicationVersionCfgData data, string errorMsg, object _) =>
            {
                // On any error message the label keeps the plain version set above.
                if (string.IsNullOrEmpty(errorMsg))
                {
                    versionText.text = data.commitId + " | " + data.GetLastCommitDate() + " | " + UnityEngine.Application.version;
                }
            });
        }

        public void OnAgeBtnClick()
        {
            Singleton<UIMgr>.Instance.AddPanelAsync<PanelAgeTip>(null, null, true);
        }
        
        public void OnStartBtnClick()
        {
            // The authorization panel is opened only when both flags hold; in every other case
            // Start goes straight to the game scene.
            if (AntiAddictionMgr.IsAntiAddictionEnabled && !AntiAddictionMgr.IsAuthorized)
            {
                Singleton<UIMgr>.Instance.AddPanelAsync<PanelRealNameAuth>((panel, errorMsg) =>
                {
                    panel.SetCloseCallback(() =>
                    {
                        // This runs only after the authorization panel closes, so the
                        // taking-effect check below is read after authorization has had its
                        // chance.
                        AntiAddictionMgr.RecordPlayedTime(0, TimeTool.GetTimestamp());

                        if (AntiAddictionMgr.IsAntiAddictionTakingEffect)
                        {
                            Singleton<UIMgr>.Instance.AddPanelAsync<PanelAntiAddiction>(null, null, true);
                        }
                        else
                        {
                            SwitchToGameScene();
                        }
                    });
                });
            }
            else
            {
                SwitchToGameScene();
            }
        }
        
        private void SwitchToGameScene()
        {
            Singleton<UIMgr>.Instance.SwitchToGameScene();
        }
    }
}
