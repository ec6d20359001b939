/*
 * Static gateway for analytics that forwards events to HawkeyeMgr and TTAppLogMgr. Init does
 * nothing off mobile or outside the OceanEngine channel. Otherwise it loads or creates a persisted
 * uid and register time, registers on the first run, logs in on every run, and reads remote config
 * to set the anti-addiction switch. Event methods encode their arguments as decimal digits joined
 * into one int id and do not check the platform or channel themselves.
 */
using Newtonsoft.Json.Linq;
using Torrevan.AntiAddiction;
using Torrevan.Common;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using System;
using UnityEngine;
using Fenleno.DataReport;
using Fenleno.Utils;

namespace Torrevan.DataReport
{
	public static class ReportMgr
	{
		const string KEY_UID = "KEY_REPORT_UID";
		const string KEY_REGISTER_TIME = "KEY_REPORT_REGISTER_TIME_MS";
		static string uid;
		static long registerTime;

		public static void Init()
		{
			if (!Application.isMobilePlatform)
			{
				return;
			}
			if (CommonEnv.Channel != Channel.OceanEngine)
			{
				return;
			}

			HawkeyeMgr.Instance.isShowLog = CommonEnv.IsShowLog;
			HawkeyeMgr.Instance.Init("torrevan", 111, "", CommonEnv.IsInternal);

			bool isFirstRegister = false;
			uid = DataTool.LoadLocalStringData(KEY_UID);
			registerTime = DataTool.LoadLocalLongData(KEY_REGISTER_TIME);
			// A missing uid or a zero time counts as a first registration, and both values are
			// regenerated and saved.
			if (string.IsNullOrEmpty(uid) || registerTime == 0)
			{
				isFirstRegister = true;
				uid = TTAppLogMgr.GetDeviceUid();
				registerTime = TimeTool.GetTimestampMS();
				DataTool.SaveLocalStringData(KEY_UID, uid);
				DataTool.SaveLocalLongData(KEY_REGISTER_TIME, registerTime);
			}
			if (CommonEnv.IsShowLog)
			{
				Debug.Log($"ReportMgr.Init uid:{uid} registerTime:{registerTime}");
			}
			if (isFirstRegister)
			{
				Register(uid, registerTime);
			}
			// Login runs on every Init, after Register on the first one.
			Login(uid);

			HawkeyeMgr.Instance.GetHawkeyeConfig(jObject =>
			{
				if (jObject != null)
				{
					// A null config, or a missing "antiAddiction" entry, leaves the switch
					// unchanged or sets it to 0 respectively.
					AntiAddictionMgr.SwitchState = (SwitchState)(jObject["antiAddiction"]?.Value<int>("value") ?? 0);
				}
			});
		}
		public static void Register(string registerUid, long registerTime)
		{
			HawkeyeMgr.Instance.InitUserData(registerUid, registerTime);
			TTAppLogMgr.SetUserUid(uid);
			TTAppLogMgr.SetRegister("wechat");
		}
		public static void Login(string userUid)
		{
			HawkeyeMgr.Instance.InitUserData(userUid, registerTime);
			HawkeyeMgr.Instance.HawkeyeReportLogin();
			TTAppLogMgr.SetUserUid(userUid);
			TTAppLogMgr.SetLogin("wechat");
		}
		public static void Report(ReportEventType eventType)
		{
			HawkeyeMgr.Instance.HawkeyeReportEvent((int)eventType);
			TTAppLogMgr.NotifyCustomEvent(eventType.GetEnumStrValue(), "{}");
		}
		public static void ReportGuideStart(GuideType guideType)
		{
			HawkeyeMgr.Instance.HawkeyeReportGuideStart((int)guideType);
		}
		public static void ReportGuideEnd(GuideType guideType)
		{
			HawkeyeMgr.Instance.HawkeyeReportGuideEnd((int)guideType);
		}
		public static void ReportStage(int stageId, StageData.PassStageAnimState state)
		{
			try
			{
				// Stage 7 with state 2 gives "20" + "007" + "2", which is 200072.
				HawkeyeMgr.Instance.HawkeyeReportEvent(int.Parse($"20{stageId.ToString().PadLeft(3, '0')}{(int)state}"));
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}
		public static void ReportDropChest(int stageId, int chestCount)
		{
			try
			{
				// Stage 7 with 3 chests gives "21" + "007" + "03", which is 2100703.
				HawkeyeMgr.Instance.HawkeyeReportEvent(int.Parse($"21" + stageId.ToString().PadLeft(3, '0') + chestCount.ToString().PadLeft(2, '0')));
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}
		public static void ReportUnlockMineField(int stageId, int mineFieldId)
		{
			try
			{
				// Stage 12 with mine field 5 gives "1" + "012" + "0005", which is 10120005.
				HawkeyeMgr.Instance.HawkeyeReportEvent(int.Parse($"1" + stageId.ToString().PadLeft(3, '0') + mineFieldId.ToString().PadLeft(4, '0')));
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}
		public static void SetRecordTime(bool isRecord)
		{
			HawkeyeMgr.Instance.SetRecordTime(isRecord);
		}
		public static void PassStage(int stageId)
		{
			// The passed stage is recorded as the current level on both services.
			HawkeyeMgr.Instance.SetHawkeyeLevel(stageId);
			TTAppLogMgr.SetHeaderInfo(stageId);
		}
	}
}
