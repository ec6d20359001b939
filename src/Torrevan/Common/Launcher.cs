/*
 * Boots the game once per process from a scene object's Start coroutine. It keeps the screen awake
 * and initializes CommonEnv, anti-addiction and reporting. It then chains the asynchronous setup
 * of resources and UI through nested callbacks. Once the UI is ready it reports that the launch
 * finished. If the current scene's name contains "theme" it builds the world; otherwise it moves
 * to the game scene or the Login scene, depending on CommonEnv.IsSkipLogin.
 */
using System.Collections;
using Torrevan.AntiAddiction;
using Torrevan.Controller;
using Torrevan.DataReport;
using Torrevan.UI;
using UnityEngine;
using Fenleno.ResManagement;
using Fenleno.Utils;

namespace Torrevan.Common
{
    public class Launcher : MonoBehaviour
    {
        /// <summary>
        /// Static, so a Launcher in a reloaded scene finds it already set and exits at once.
        /// </summary>
        private static bool initFlag = false;
        private IEnumerator Start()
        {
            if (initFlag)
                yield break;
            initFlag = true;

            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
            // Waits one frame before the environment settings are read.
            yield return null;
            CommonEnv.Init();

            AntiAddictionMgr.Init(TimeTool.GetTimestamp());
        
            ReportMgr.Init();
            // Time recording is switched on before the first event, so LaunchStart is timed.
            ReportMgr.SetRecordTime(true);
            ReportMgr.Report(ReportEventType.LaunchStart);

            yield return null;
            // Init
            UpdateMgrFenlenoImpl.InitSingletonInstance();
            ResMgr.Instance.Init(() =>
            {
                UIMgr.Instance.Init(() =>
                {
                    ReportMgr.Report(ReportEventType.LaunchFinish);

                    // The name is lowercased first, so the match ignores case.
                    if (UIMgr.Instance.GetSceneName().ToLower().Contains("theme"))
                    {
                        // The UI's init-finished broadcast waits until the world has been built.
                        WorldMgr.Instance.Init(() =>
                        {
                            UIMgr.Instance.BroadcastOnInitFinish();
                        });
                    }
                    else
                    {
                        if (CommonEnv.IsSkipLogin)
                        {
                            UIMgr.Instance.SwitchToGameScene();
                        }
                        else
                        {
                            UIMgr.Instance.SwitchScene("Login");
                        }
                    }
                });
            }, "0.0.0.1");
            yield break;
        }
    }
}
