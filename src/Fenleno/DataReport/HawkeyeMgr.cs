/*
 * Sends analytics reports over HTTP. Init stores app, game and channel settings, and InitUserData
 * binds a user id and restores that user's one-time events from local storage. Each public Report
 * method builds a reportId and passes it to HawkeyeReport, which adds the shared user fields and
 * posts to the report endpoint. Every send is skipped until Init has run. When recording is on,
 * Update posts a heartbeat once heartbeatInterval milliseconds have passed, and events sent
 * through HawkeyeReportEvent go out only once per user id.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Fenleno.Utils;
using Fenleno.Network;

namespace Fenleno.DataReport
{
    public class HawkeyeMgr : Singleton<HawkeyeMgr>
    {
        const string KEY_REPORTED_FUNNEL_EVENTS =
            "KEY_REPORTED_FUNNEL_EVENTS_"; // + uid，逗号分隔，记录已经上报过的一次性事件id
        const string KEY_REPORTED_CHAPTER_RECORDS =
            "KEY_REPORTED_CHAPTER_RECORDS_"; // + uid
        bool initFlag = false;

        const string hawkeyeBaseUrl = "https://stats.example/"; //外网
        const string hawkeyeInternalBaseUrl = "https://stats-internal.example/"; //内网

        private bool isInternal = false;
        /// <summary>
        /// isInternal, set by Init, picks which of the two base URLs every request uses.
        /// </summary>
        private string BaseUrl => isInternal ? hawkeyeInternalBaseUrl : hawkeyeBaseUrl;

        string hawkeyeAppName = null;
        int hawkeyeGameID = 0;
        /// <summary>
        /// These user fields are attached to every report; until InitUserData runs, userId is null
        /// and registerTime is 0.
        /// </summary>
        long hawkeyeRegisterTime = 0;
        string hawkeyeUUid = null;
        int hawkeyeLevel = 1;
        string cid = "";

        /// <summary> 发送心跳的间隔时间 </summary>
        long heartbeatInterval = 30000; // 30秒
        /// <summary>
        /// Set by InitUserData, so the first heartbeat comes one interval after user data is
        /// loaded. If never set it stays 0, and the first Update check sends at once.
        /// </summary>
        long curSendHeartbeatTimestampMS = 0; // 发送心跳的客户端时间戳

        private bool isRecord = false;
        public bool isShowLog = false;
        /// <summary>
        /// Ids already sent by HawkeyeReportEvent for the current user, reloaded on every
        /// InitUserData call.
        /// </summary>
        readonly HashSet<int> reportedFunnelEvents = new HashSet<int>();

        /// <summary>
        /// Must run before any report or config request. Calling it again overwrites the settings
        /// without touching user data.
        /// </summary>
        public void Init(string appName, int gameId, string channelId, bool isInternal = false)
        {
            initFlag = true;
            hawkeyeAppName = appName;
            hawkeyeGameID = gameId;
            this.cid = channelId;
            this.isInternal = isInternal;

            if (isShowLog)
                Debug.Log(string.Format("初始化鹰眼，appName：{0}，gameId：{1}, cid：{2}，isInternal：{3}", appName, gameId,
                    channelId, isInternal));
        }

        /// <summary>
        /// Clearing the set first keeps one user's sent events from suppressing another's, and the
        /// stored list is read from a key ending in this uid. The level is reset to 1 here without
        /// sending a level report.
        /// </summary>
        public void InitUserData(string uid, long registerTime)
        {
            hawkeyeUUid = uid;
            hawkeyeRegisterTime = registerTime;
            hawkeyeLevel = 1;
            curSendHeartbeatTimestampMS = TimeTool.GetTimestampMS();

            reportedFunnelEvents.Clear();
            var reportedEventStr = DataTool.LoadLocalStringData(KEY_REPORTED_FUNNEL_EVENTS + hawkeyeUUid, "");
            if (!string.IsNullOrEmpty(reportedEventStr))
            {
                var reportedEvents = StringTool.SplitToIntArray(reportedEventStr, ',');
                foreach (int eventId in reportedEvents)
                {
                    if (!reportedFunnelEvents.Contains(eventId))
                    {
                        reportedFunnelEvents.Add(eventId);
                    }
                }
            }
        }

        /// <summary>
        /// Only gates the heartbeat in Update; all other reports are sent regardless.
        /// </summary>
        public void SetRecordTime(bool isRecord)
        {
            this.isRecord = isRecord;
        }

        /// <summary>
        /// Stores the level and sends a level report at once, so later reports carry the new value;
        /// level 12 gives reportId 07-12.
        /// </summary>
        public void SetHawkeyeLevel(int level = 1)
        {
            hawkeyeLevel = level;

            HawkeyeReportLevel();
        }

        /// <summary>
        /// 一、获取上报配置
        /// </summary>
        public void GetHawkeyeConfig(Action<JObject> callback)
        {
            // Before Init no request is sent and the callback receives null straight away.
            if (!initFlag)
            {
                callback(null);
                return;
            }

            JObject requestData = new JObject
            {
                { "app", hawkeyeAppName }
            };

            HttpClient.Instance.SendRequest(NetRequest.CreateWithUrl(BaseUrl + "manager/getConfig", requestData),
                (response) =>
                {
                    if (isShowLog)
                        Debug.LogFormat("GetHawkeyeConfig from<{0}> response: {1}", response.fullUrl, response.data);

                    // A missing response or missing data reaches the callback as null.
                    callback?.Invoke(response?.data);
                    return true;
                });
        }

        void HawkeyeReport(JObject upData)
        {
            if (!initFlag)
            {
                return;
            }

            if (upData == null)
            {
                upData = new JObject();
            }

            // JObject.Add throws when a property already exists, so callers must not put gameId,
            // userId, registerTime, level or cid into upData themselves.
            upData.Add("gameId", hawkeyeGameID);
            upData.Add("userId", hawkeyeUUid);
            upData.Add("registerTime", hawkeyeRegisterTime);
            upData.Add("level", hawkeyeLevel);
            upData.Add("cid", cid);

            if (isShowLog)
                Debug.LogFormat("HawkeyeReport to<{0}> request: {1}", BaseUrl + "report", upData);

            // Nothing waits on this request. The response is only logged when isShowLog is set,
            // and failures go to HandleError.
            HttpClient.Instance.SendRequest(NetRequest.CreateWithUrl(BaseUrl + "report", upData),
                response =>
                {
                    if (isShowLog)
                        Debug.LogFormat("HawkeyeReport from<{0}> response: {1}", response.fullUrl,
                            response.data);
                    return true;
                }, HandleError);
        }

        public void HawkeyeReportLogin()
        {
            JObject reportData = new JObject
            {
                { "reportId", "01" }
            };

            HawkeyeReport(reportData);
        }

        public void HawkeyeReportHeartbeat()
        {
            JObject reportData = new JObject
            {
                { "reportId", "02" }
            };

            HawkeyeReport(reportData);
        }

        public void HawkeyeReportGame(long timestampS)
        {
            JObject reportData = new JObject
            {
                { "reportId", "03-000-" + timestampS }
            };
            // The timestamp is appended as given, so 120 gives reportId 03-000-120.
            HawkeyeReport(reportData);
        }

        public void HawkeyeReportLevel()
        {
            JObject reportData = new JObject
            {
                { "reportId", "07-" + hawkeyeLevel }
            };

            HawkeyeReport(reportData);
        }

        public void HawkeyeReportAdvertOpen(int advertId)
        {
            JObject reportData = new JObject
            {
                { "reportId", "06-00-" + advertId }
            };
            HawkeyeReport(reportData);
        }

        public void HawkeyeReportAdvertShow(int advertId)
        {
            JObject reportData = new JObject
            {
                { "reportId", "06-01-" + advertId }
            };
            HawkeyeReport(reportData);
        }

        public void HawkeyeReportAdvertEnd(int advertId)
        {
            JObject reportData = new JObject
            {
                { "reportId", "06-02-" + advertId }
            };
            HawkeyeReport(reportData);
        }

        public void HawkeyeReportCustom(string customEventId)
        {
            JObject reportData = new JObject
            {
                { "reportId", customEventId }
            };
            HawkeyeReport(reportData);
        }

        public void HawkeyeReportEvent(int eventId)
        {
            // Before Init the report would be dropped, so the event is not marked as sent either.
            if (!initFlag || HasReportedBefore(eventId))
            {
                return;
            }
            
            // The id is saved before the request is sent and nothing waits for the response, so it
            // counts as sent whatever the request's outcome.
            AddReportedEvent(eventId);
            
            JObject reportData = new JObject
            {
                { "reportId", "04-00-" + eventId }
            };
            HawkeyeReport(reportData);
        }
        
        public void HawkeyeReportGuideStart(int guideId,bool isBattleGuide=false)
        {
            JObject reportData = new JObject
            {
                { "reportId", "04-01-" + guideId + (isBattleGuide?"011":"001")}
            };
            // The suffix is appended straight after the id with no separator, so guide 5 gives
            // 04-01-5001, or 04-01-5011 for a battle guide; the end report uses 002 and 012 the
            // same way.
            HawkeyeReport(reportData);
        }

        public void HawkeyeReportGuideEnd(int guideId,bool isBattleGuide=false)
        {
            JObject reportData = new JObject
            {
                { "reportId", "04-01-" + guideId +  (isBattleGuide?"012":"002")}
            };
            HawkeyeReport(reportData);
        }

        /// <summary>
        /// 判断功能事件是否已经上报过
        /// </summary>
        bool HasReportedBefore(int customEvent)
        {
            return reportedFunnelEvents.Contains(customEvent);
        }

        /// <summary>
        /// 把功能事件保存到本地防止多次上报
        /// </summary>
        void AddReportedEvent(int customEvent)
        {
            // Each new id rewrites the whole stored list as comma-separated text in HashSet
            // enumeration order, so ids 3 and 7 give "3,7" or "7,3". An id already present writes
            // nothing.
            if (!reportedFunnelEvents.Contains(customEvent))
            {
                reportedFunnelEvents.Add(customEvent);
                var reportedEvents = new StringBuilder();
                foreach (var id in reportedFunnelEvents)
                {
                    if (reportedEvents.Length > 0)
                    {
                        reportedEvents.Append(',');
                    }
                    reportedEvents.Append(id);
                }
                string reportedEventStr = reportedEvents.ToString();
                DataTool.SaveLocalStringData(KEY_REPORTED_FUNNEL_EVENTS + hawkeyeUUid, reportedEventStr);
            }
        }

        /// <summary>
        /// Errors are only logged, and only when isShowLog is set.
        /// </summary>
        bool HandleError(NetError error)
        {
            if (isShowLog)
                Debug.LogFormat("HawkeyeManager error: {0}", error);
            return true;
        }

        private void Update()
        {
            if (!isRecord) return;

            if (!initFlag)
            {
                return;
            }

            long curTimestampMS = TimeTool.GetTimestampMS();
            // With the last send at 10000 ms and now at 40000 ms the gap is 30000, which meets the
            // interval and sends. The stamp moves to now, not to last plus interval, so a long
            // pause yields one beat rather than several.
            if (curTimestampMS - curSendHeartbeatTimestampMS >= heartbeatInterval)
            {
                curSendHeartbeatTimestampMS = curTimestampMS;
                HawkeyeReportHeartbeat();
            }
        }
    }
}
