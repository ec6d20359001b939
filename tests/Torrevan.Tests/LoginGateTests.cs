using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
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
                StandIn.Settings.AssetsPath = Environment.GetEnvironmentVariable("TORREVAN_ASSETS") ?? RepoAssets();
                StandIn.Settings.DataPath = Path.Combine(Path.GetTempPath(), "torrevan-test-" + Guid.NewGuid().ToString("N"));
                StandIn.Engine.Reset();
                typeof(Torrevan.Common.Launcher).GetField("initFlag", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                UnityEngine.SceneManagement.SceneManager.LoadScene("Launcher");
                Until(() => UnityEngine.Object.FindObjectOfType<GSLogin>() != null);

                UnityEngine.Object.FindObjectOfType<GSLogin>().transform.Find("StartButton").GetComponent<Button>().onClick.Invoke();
                Until(() => UnityEngine.Object.FindObjectOfType<PanelRealNameAuth>() != null);
                var panel = UnityEngine.Object.FindObjectOfType<PanelRealNameAuth>();
                var submit = panel.transform.Find("SubmitButton").GetComponent<Button>();

                panel.inputFieldName.text = "张三";
                panel.inputFieldIDNumber.text = "110105194912310021"; // wrong check digit
                submit.onClick.Invoke();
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

        static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !condition(); i++) StandIn.Engine.Frame();
            Assert.True(condition());
        }

        static string RepoAssets([CallerFilePath] string thisFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "Assets"));
        }
    }
}
