// Stand-in for the report server that HawkeyeMgr posts to: takes "report" and "manager/getConfig" as JSON, keeps
// what it got, and answers {"errcode": 0, ...}; getConfig carries the anti-addiction switch from its own setting.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace StandIn.Servers
{
    public sealed class ReportServer
    {
        readonly List<JObject> m_Reports = new List<JObject>();
        readonly List<JObject> m_ConfigRequests = new List<JObject>();

        /// <summary>
        /// The "antiAddiction" switch getConfig hands out (0 Auto, 1 On, 2 Off: the client's SwitchState).
        /// TORREVAN_REPORT_ANTI_ADDICTION, default 0.
        /// </summary>
        public int AntiAddictionSwitch { get; set; } =
            int.TryParse(Environment.GetEnvironmentVariable("TORREVAN_REPORT_ANTI_ADDICTION"), out int v) ? v : 0;

        /// <summary>Every report body received, in order.</summary>
        public List<JObject> Reports { get { lock (m_Reports) return new List<JObject>(m_Reports); } }

        /// <summary>Every getConfig body received, in order.</summary>
        public List<JObject> ConfigRequests { get { lock (m_Reports) return new List<JObject>(m_ConfigRequests); } }

        /// <summary>How many reports with this reportId arrived.</summary>
        public int Count(string reportId)
        {
            int n = 0;
            foreach (var r in Reports) if ((string)r["reportId"] == reportId) n++;
            return n;
        }

        internal bool Handles(string path) { return path == "/report" || path == "/manager/getConfig"; }

        internal HttpReply Handle(HttpExchange x)
        {
            JObject body;
            try { body = JObject.Parse(x.Text); }
            catch (Exception) { return HttpReply.Error(400, "body is not a JSON object"); }

            if (x.Path == "/manager/getConfig")
            {
                string app = (string)body["app"];
                if (string.IsNullOrEmpty(app)) return HttpReply.Json(new JObject { { "errcode", 1 }, { "errmsg", "app missing" } });
                lock (m_Reports) m_ConfigRequests.Add(body);
                UnityEngine.Debug.Log("[ReportServer] getConfig app:" + app + " antiAddiction:" + AntiAddictionSwitch);
                return HttpReply.Json(new JObject { { "errcode", 0 }, { "app", app }, { "antiAddiction", new JObject { { "value", AntiAddictionSwitch } } } });
            }

            string reportId = (string)body["reportId"];
            if (string.IsNullOrEmpty(reportId) || body["gameId"] == null || body["userId"] == null)
                return HttpReply.Json(new JObject { { "errcode", 1 }, { "errmsg", "reportId, gameId or userId missing" } });
            lock (m_Reports) m_Reports.Add(body);
            UnityEngine.Debug.Log("[ReportServer] report " + reportId + " gameId:" + body["gameId"] + " userId:" + body["userId"] + " level:" + body["level"]);
            return HttpReply.Json(new JObject { { "errcode", 0 } });
        }
    }
}
