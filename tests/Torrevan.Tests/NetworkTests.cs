/*
 * Runs two tests against local report and game servers started fresh for each. The first
 * initialises the environment, anti-addiction and reporting on Android with the OceanEngine
 * channel. It checks that LaunchStart, reported twice, reaches the server once, and that login
 * report "01" carries game id 111 and the stored report uid. It also checks that the server's
 * anti-addiction switch arrives and that the Android bridge gets register and custom-event calls.
 * The second sends a data request plain and encrypted, then alters the reply bytes to provoke CRC
 * and decode errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Fenleno.Network;
using Fenleno.Utils;
using Newtonsoft.Json.Linq;
using StandIn.Servers;
using Torrevan.AntiAddiction;
using Torrevan.Common;
using Torrevan.DataReport;
using UnityEngine;
using Xunit;

namespace Torrevan.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// A new unique directory under the temp path is set before Reset, so each test starts with
        /// a data path no earlier run wrote to.
        /// </summary>
        static void FreshEngine()
        {
            StandIn.Settings.DataPath = Path.Combine(Path.GetTempPath(), "torrevan-test-" + Guid.NewGuid().ToString("N"));
            StandIn.Engine.Reset();
        }

        // Replies come back on a worker thread and show on a later frame.
        static void Until(Func<bool> condition)
        {
            // Up to 500 frames with 10 ms sleeps, about five seconds or more; the final Assert
            // fails the test if the condition never became true.
            for (int i = 0; i < 500 && !condition(); i++) { StandIn.Engine.Frame(); Thread.Sleep(10); }
            Assert.True(condition());
        }

        [Fact]
        public void ReportsReachTheReportServerOncePerEventAndItsSwitchReachesAntiAddiction()
        {
            var platform = StandIn.Settings.Platform;
            StandIn.Settings.Platform = RuntimePlatform.Android;
            try
            {
                FreshEngine();
                using var servers = LocalServer.Start();
                servers.Report.AntiAddictionSwitch = (int)SwitchState.On;
                CommonEnv.Init();
                CommonEnv.Channel = Channel.OceanEngine;
                AntiAddictionMgr.Init(TimeTool.GetTimestamp());
                // Bridge calls made during the earlier Init steps are dropped, so the checks below
                // see only calls from ReportMgr.Init onward.
                StandIn.AndroidBridge.Calls.Clear();

                ReportMgr.Init();
                ReportMgr.Report(ReportEventType.LaunchStart);
                ReportMgr.Report(ReportEventType.LaunchStart);
                // The server counts reports by id, and LaunchStart's id is "04-00-" followed by
                // the enum's numeric value.
                string launchStart = "04-00-" + (int)ReportEventType.LaunchStart;
                Until(() => servers.Report.Count(launchStart) == 1 && servers.Report.Count("01") == 1 && AntiAddictionMgr.SwitchState == SwitchState.On);
                // These extra frames give a duplicate LaunchStart time to arrive if one were sent,
                // so the count check below can catch it.
                StandIn.Engine.RunFrames(10);

                Assert.Equal(1, servers.Report.Count(launchStart));
                Assert.Equal("torrevan", (string)servers.Report.ConfigRequests.Single()["app"]);
                var login = servers.Report.Reports.First(r => (string)r["reportId"] == "01");
                Assert.Equal(111, (int)login["gameId"]);
                Assert.Equal(PlayerPrefs.GetString("KEY_REPORT_UID"), (string)login["userId"]);
                Assert.Contains(StandIn.AndroidBridge.Calls, c => c.EndsWith(".setRegister(wechat)"));
                Assert.Contains(StandIn.AndroidBridge.Calls, c => c.EndsWith(".notifyCustomEvent(LaunchStart, {})"));
            }
            finally
            {
                StandIn.Settings.Platform = platform;
                // Channel is a shared static changed above, so it is set back here.
                CommonEnv.Channel = Channel.Fenleno;
            }
        }

        [Fact]
        public void EncryptedRequestRoundTripsWithItsCrcChecked()
        {
            FreshEngine();
            using var servers = LocalServer.Start();
            NetResponse response = null;
            NetError error = null;
            // Both results are cleared first so Until waits for this request's own callback and
            // not one left from the previous Send.
            void Send(bool encrypt)
            {
                response = null;
                error = null;
                var request = NetRequest.Create(NetProtocolType.Data, "https://game.example/", "stage/pass",
                    new JObject { { "stage", 7 }, { "note", new string('a', 200) } });
                request.isEncrypt = encrypt;
                request.sequence = 5;
                HttpClient.Instance.SendRequest(request, r => { response = r; return true; }, e => { error = e; return true; });
                Until(() => response != null || error != null);
            }

            Send(false);
            Assert.Null(error);
            Assert.Equal(7, (int)response.data["echo"]["stage"]);

            Send(true);
            Assert.Null(error);
            Assert.Equal(7, (int)response.data["echo"]["stage"]);
            Assert.Equal(5, response.sequence);
            Assert.False(response.IsCrcCheckFail);
            // The server's last recorded request holds stage 7, so it read the encrypted body back
            // to the original values.
            Assert.Equal(7, (int)servers.Game.Requests.Last()["stage"]);

            // One bit flipped inside the body on the way back: still JSON, but the CRC no longer matches.
            servers.Game.Wire = b => { b[b.Length - 20] ^= 1; return b; };
            Send(true);
            // A null response shows the success callback never ran; only the error callback fired.
            Assert.Null(response);
            Assert.Equal(NetErrorType.CrcFail, error.type);

            // A reply cut short cannot be decrypted.
            servers.Game.Wire = b => b.Take(10).ToArray();
            Send(true);
            Assert.Null(response);
            Assert.Equal(NetErrorType.DecodeError, error.type);
        }
    }
}
