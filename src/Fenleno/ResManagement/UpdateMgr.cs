/*
 * Abstract singleton base for app and resource updating that tracks the installed app version and
 * the active resource version, keeps them in PlayerPrefs and decides at startup whether downloaded
 * resources may be kept. Init stores the build versions, loads the saved resource version, then
 * calls VerifyAppAndResVersion. That method resets resources to the build version after a new app
 * install or when ResMgr rejects the saved version, and otherwise initializes ResMgr with the
 * saved version. A reset clears ResMgr, empties the download directory and saves the build
 * version, which also broadcasts an UpdateResVersion event. Update checks and downloads are
 * abstract and are left to subclasses.
 */
using System;
using System.IO;

using UnityEngine;
using Fenleno.Utils;
using Fenleno.Network;
using System.Text;
using Fenleno.IO;
using Newtonsoft.Json.Linq;

namespace Fenleno.ResManagement
{
    /// <summary>
    /// 资源管理器
    /// </summary>
    public abstract class UpdateMgr : Singleton<UpdateMgr>
    {
        /// <summary>
        /// Environment ids meant to be passed to SwitchPreviewEnvironment.
        /// </summary>
        public const int ENVIRONMENT_PUBLISH = 0;
        public const int ENVIRONMENT_PREVIEW = 1;
        /// <summary>
        /// PlayerPrefs keys under which the last handled app version and the active resource
        /// version are stored.
        /// </summary>
        protected const string KEY_APP_VERSION = "KEY_APP_VERSION";
        protected const string KEY_RES_VERSION = "KEY_RES_VERSION";

        /// <summary>
        /// File in the download directory whose text LoadNeedRestartVersions returns.
        /// </summary>
        public const string NEED_RESTART_VERSION_FILE_NAME = "restart.txt";

        /// <summary>
        /// Static and shared by every instance; SaveResVersion broadcasts UpdateResVersion through
        /// it with the new version string.
        /// </summary>
        public static EventCenter<UpdateEvent> eventCenter = new EventCenter<UpdateEvent>();

        /// <summary>
        /// 是否拉取最新的资源清单
        /// </summary>
        public static bool assetLoadedFlag = false;
        public static bool restartAfterUpdateFlag = false;

        public abstract void SwitchPreviewEnvironment(int environment);
        public abstract void SetGrayUpdateInfo(string userId, string worldId);
        

        //检查更新
        public abstract void CheckAppUpdate(bool isGray, CheckUpdateCallback callback);
        
        //开始App更新
        public abstract void StartAppUpdate(UpdateProgressCallback callback, InstallAppCallback installCallback);

        //检查资源更新
        public abstract void CheckResUpdate(bool isGray, CheckUpdateCallback callback);

        //开始资源更新
        public abstract void StartResUpdate(UpdateProgressCallback callback);

        public abstract void StopUpdate(Action callback);
        public abstract void ContinueUpdate();

        /// <summary>
        /// Virtual so a subclass can move it; ClearDownloadDir, MakeDownloadDir and
        /// LoadNeedRestartVersions all resolve paths through it.
        /// </summary>
        public virtual string DownloadResPath
        {
            get
            {
                return Application.persistentDataPath + "/Download";
            }
        }

        public virtual string AppVersion
        {
            get
            {
                return appVersion;
            }
        }

        public virtual string ResVersion
        {
            get
            {
                return resVersion;
            }
        }

        /// <summary>
        /// HandleNewVersion only ever sets this to true and never resets it.
        /// </summary>
        public bool HasNewVersion { get; set; } = false;
        public bool IsUpdateForce { get; set; } = false;
        /// <summary>
        /// Overwritten by Init, and resVersion is overwritten by LoadResVersion.
        /// </summary>
        protected string appVersion = "1.0.0.0";

        protected string resVersion = "1.0.0.1";
        protected string buildResVersion = "1.0.0.1";
        protected UpdateMgr()
        { }

        /// <summary>
        /// Init ResMgr
        /// </summary>

        public virtual void Init(string buildAppVersion, string buildResVersion, Action callback)
        {
            // Order matters: buildResVersion must be set before LoadResVersion, because it is the
            // fallback when nothing is saved, and loading must come before verification, which
            // compares the two. The log shows resVersion after any reset.
            appVersion = buildAppVersion;
            this.buildResVersion = buildResVersion;
            LoadResVersion();
            VerifyAppAndResVersion(callback);
            Debug.Log($"UpdateMgr.Init buildAppVersion:{buildAppVersion} buildResVersion:{buildResVersion} savedResVersion:{resVersion}");
        }

        /// <summary>
        /// Verify Install App Version
        /// </summary>
        public void VerifyAppAndResVersion(Action callback)
        {
            // The app version is recorded before the reset, so the next launch with the same build
            // no longer counts as a new install.
            if (IsNewVersionAppInstalled())
            {
                //First Init After New App Install
                SetNewVersionAppInstalledHandleFinish();
                ResetResVersion(callback);
                return;
            }
            else
            {
                // Validity is decided by ResMgr; a rejected version falls back to the build
                // version in the same way as a new install.
                if (!ResMgr.Instance.IsResVersionValid(resVersion, buildResVersion))
                {
                    //StreamingAssets下的资源版本异常（diff包提取失败）
                    Debug.Log($"UpdateMgr.VerifyAppAndResVersion detected invalid res version:{resVersion}, set it back to {buildResVersion}");
                    ResetResVersion(callback);
                }
                else
                {
                    //正常启动
                    ResMgr.Instance.Init(callback, ResVersion);
                }
            }
        }

        /// <summary>
        /// ResVersion回退
        /// </summary>
        public void ResetResVersion(Action callback)
        {
            // Clearing ResMgr and the download directory before saving means the catalog is
            // reloaded only from the build version.
            ResMgr.Instance.Clear();
            ClearDownloadDir();
            SaveResVersion(buildResVersion);
            // An already initialized ResMgr reloads its catalog, while a fresh one is initialized;
            // both pass the callback, which receives the completion.
            if (ResMgr.Instance.IsInited())
            {
                ResMgr.Instance.ReloadCatalog(callback, ResVersion);
            }
            else
            {
                ResMgr.Instance.Init(callback, ResVersion);
            }
        }

        /// <summary>
        /// Each step runs in its own try so that one failure does not skip the rest; unlike
        /// ResetResVersion, this neither reloads nor initializes ResMgr.
        /// </summary>
        public void CleanupCache()
        {
            try
            {
                ResMgr.Instance.Clear();
                Debug.Log($"UpdateMgr.CleanupCache ResMgr.Clear Finish.");
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
            try
            {
                ClearDownloadDir();
                Debug.Log($"UpdateMgr.CleanupCache ClearDownloadDir Finish.");
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
            try
            {
                SaveResVersion(buildResVersion);
                Debug.Log($"UpdateMgr.CleanupCache Reset BuildResVersion Finish.");
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        public bool IsNewVersionAppInstalled()
        {
            string savedAppVersion = PlayerPrefs.GetString(KEY_APP_VERSION, "0.0.0.0");

            if (CompareVersion(appVersion, savedAppVersion) != 0)
            {
                Debug.Log($"New version installed detected!  buildAppVersion:{appVersion}  savedAppVersion:{savedAppVersion}");
                return true;
            }

            if (CompareVersion(buildResVersion, resVersion) > 0)
            {
                Debug.Log($"New version installed detected!  buildResVersion:{buildResVersion}  savedResVersion:{resVersion}");
                return true;
            }

            Debug.Log("Not new version app.");
            return false;
        }

        public void SetNewVersionAppInstalledHandleFinish()
        {
            PlayerPrefs.SetString(KEY_APP_VERSION, appVersion);
            PlayerPrefs.Save();
        }

        public string LoadResVersion()
        {
            // Falls back to buildResVersion when nothing has been saved yet, so a fresh install
            // starts at the build version.
            resVersion = PlayerPrefs.GetString(KEY_RES_VERSION, buildResVersion);
            return resVersion;
        }

        public void SaveResVersion(string resVersion)
        {
            // The parameter shadows the field, so this. is needed to update the in-memory value as
            // well as the stored one.
            this.resVersion = resVersion;
            PlayerPrefs.SetString(KEY_RES_VERSION, resVersion);
            PlayerPrefs.Save();
            eventCenter.Broadcast(UpdateEvent.UpdateResVersion, resVersion);
        }

        /// <summary>
        /// 比较版本大小 数值比较
        /// 前一个比后一个大返回1、返回0表示相等，返回-1表示前一个比后一个小
        /// </summary>
        /// <param name="versionA"></param>
        /// <param name="versionB"></param>
        /// <returns></returns>
        public static int CompareVersion(string versionA, string versionB)
        {
            return StringTool.CompareVersion(versionA, versionB);
        }

        /// <summary>
        /// The directory is emptied and then recreated; exceptions are logged and not rethrown, so
        /// callers continue with the steps that follow.
        /// </summary>
        public void ClearDownloadDir()
        {
            try
            {
                FileTool.CleanupDirectory(DownloadResPath);
                MakeDownloadDir();
            }
            catch (Exception ex)
            {
                Debug.LogError("ClearDownloadDir exception:" + ex.StackTrace);
            }
        }

        public void MakeDownloadDir()
        {
            string dirPath = DownloadResPath;
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
        }

        public void HandleNewVersion(JObject downData)
        {
            var version = downData.GetValue("version")?.Value<string>() ?? "";
            if (!string.IsNullOrEmpty(version))
            {
                var res = CompareVersion(version, resVersion);
                if (res > 0)
                {
                    HasNewVersion = true;
                }

                var force = downData.GetValue("force");
                if (force != null)
                {
                    IsUpdateForce = force.Value<bool>();
                }
                Debug.Log($"HandleNewVersion:{version} ResVersion:{resVersion} HasNewVersion:{HasNewVersion} IsUpdateForce:{IsUpdateForce}");
            }
        }

        /// <summary>
        /// Returns the file text, or null when the file is missing or reading it throws.
        /// </summary>
        public string LoadNeedRestartVersions()
        {
            try
            {
                var path = Path.Combine(DownloadResPath, NEED_RESTART_VERSION_FILE_NAME);
                if (File.Exists(path))
                {
                    return File.ReadAllText(path);
                }
            }
            catch(Exception ex)
            {
                Debug.LogError(ex);
            }
            return null;
        }
    }
}
