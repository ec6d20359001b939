/*
 * Drives the login screen with the platform set to Android through the real-name panel. A submit
 * with a malformed ID number must leave the player unauthorized, keep the panel open and show a
 * non-empty tip. A well-formed number must authorize, close the panel and store 1 under
 * KEY_AUTHORIZED in PlayerPrefs. The original platform is put back in finally so later tests see
 * it unchanged.
 */
using Torrevan.AntiAddiction;
using Torrevan.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Torrevan.Tests
{
    public class LoginGateTests
    {
        [Fact]
        public void RealNamePanelRefusesAMalformedIdAndPassesAWellFormedOne()
        {
            var platform = StandIn.Settings.Platform;
            StandIn.Settings.Platform = RuntimePlatform.Android; // a phone: the gate applies
            try
            {
                GameBoot.ToLogin().transform.Find("StartButton").GetComponent<Button>().onClick.Invoke();
                GameBoot.FramesUntil(() => UnityEngine.Object.FindObjectOfType<PanelRealNameAuth>() != null, "the real-name panel");
                var panel = UnityEngine.Object.FindObjectOfType<PanelRealNameAuth>();
                var submit = panel.transform.Find("SubmitButton").GetComponent<Button>();

                panel.inputFieldName.text = "张三";
                panel.inputFieldIDNumber.text = "110105194912310021"; // wrong check digit
                submit.onClick.Invoke();
                // Frames run here so the refusal tip can appear; the second submit asserts with no
                // frames run, so authorizing and closing happen within the click.
                StandIn.Engine.RunFrames(5);
                Assert.False(AntiAddictionMgr.IsAuthorized);
                Assert.True(panel.isOpened);
                Assert.Contains(UIMgr.Instance.popPanelList, p => p is PanelTip tip && tip.tipStr.text.Length > 0);

                panel.inputFieldIDNumber.text = "11010519491231002X";
                submit.onClick.Invoke();
                Assert.True(AntiAddictionMgr.IsAuthorized);
                Assert.True(panel.isClosed);
                Assert.Equal(1, PlayerPrefs.GetInt("KEY_AUTHORIZED", 0));
            }
            finally
            {
                StandIn.Settings.Platform = platform;
            }
        }
    }
}
