/*
 * Boots to the Login scene and checks two things: that the version label joins the commit id, read
 * from the packaged version table, with the application version, and that the age button opens its
 * tip panel.
 */
using System.IO;
using Fenleno.Utils;
using Newtonsoft.Json.Linq;
using Torrevan.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Torrevan.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void LauncherReachesLoginWhichShowsTheVersionTable()
        {
            GSLogin login = GameBoot.ToLogin();
            string table = DataTool.DecodeAndDecompressBytesIntoString(
                File.ReadAllBytes(StandIn.Settings.StreamingAssetsPath + "/Config/version.bytes"));
            string commitId = (string)JObject.Parse(table)["commitId"];
            // Polled, because the label fills in only once the table's asynchronous load
            // completes.
            GameBoot.FramesUntil(() => login.versionText.text.StartsWith(commitId + " | "), "the version from the table");
            Assert.EndsWith(" | " + Application.version, login.versionText.text);

            login.transform.Find("AgeButton").GetComponent<Button>().onClick.Invoke();
            GameBoot.FramesUntil(() => Object.FindObjectOfType<PanelAgeTip>() != null, "the age tip panel");
        }
    }
}
