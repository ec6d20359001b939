/*
 * Drives a load of all config tables and reports progress through one callback. StartLoad calls
 * the LoadConfigsInternal hook, whose override registers each table with LoadConfigDataAsync. Each
 * registration raises totalCount, and each completion that goes through OnLoadConfigFinish raises
 * loadedCount. Init adds the BigNumber and bool converters to the serializer that ConfigTool
 * parses with.
 */
using System.Collections.Generic;
using UnityEngine;
using Fenleno.ResManagement;
using Fenleno.Utils;

namespace Fenleno.Data
{
    /// <summary>
    /// 配置表只读类
    /// </summary>
    public class ConfigData
    {
        protected bool loadedFlag;

        public static ConfigData Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigData();
                    instance.Init();
                }
                return instance;
            }
        }

        private static ConfigData instance;
        public virtual void Init()
        {
            Singleton<ConfigTool>.Instance.serializer.Converters.Add(new BigNumberJsonConverter());
            Singleton<ConfigTool>.Instance.serializer.Converters.Add(new BooleanJsonConverter());
        }

        protected int totalCount;
        protected int loadedCount;
        protected ConfigLoadCallback loadCallback;
        public virtual void ResetLoadProgress(ConfigLoadCallback callback)
        {
            totalCount = 0;
            loadedCount = 0;
            loadCallback = callback;
        }

        /// <summary>
        /// 开始读取配置表，非增量加载，明确目的：读取所有配置表并解析到内存或填充到处理入口
        /// </summary>
        public virtual void StartLoad(bool isReload, ConfigLoadCallback callback)
        {
            // A call that is not a reload reports progress 1 at once without loading. loadedFlag
            // is set before loading starts, so this also happens while a first load is still
            // running.
            if (!isReload && loadedFlag)
            {
                callback(1, null);
                return;
            }
            loadedFlag = true;
            loadCallback = callback;
            LoadConfigsInternal();
        }

        protected virtual void LoadConfigsInternal()
        {
        }
        public virtual void LoadConfigDataAsync<T>(string path, ResMgr.LoadAssetDelegate<T> callback = null)
        {
            totalCount++;
            // A callback supplied by the caller replaces the progress handler. That table then
            // advances loadedCount only if the callback calls OnLoadConfigFinish itself.
            callback ??= OnLoadConfigFinish<T>;
            ConfigTool.LoadConfigAsync(path, callback);
        }
        public virtual void LoadConfigDataAsync<T>(string path, ref List<T> outList, ResMgr.LoadAssetDelegate<List<T>> callback = null)
        {
            totalCount++;
            callback ??= OnLoadConfigFinish<List<T>>;
            ConfigTool.LoadConfigAsync(path, ref outList, callback);
        }

        protected virtual void OnLoadConfigFinish<T>(T asset, string errorMsg, object param)
        {
            loadedCount++;
            // Failed tables also count as loaded. Example: with 4 tables registered, the reports
            // are 0.25, 0.5, 0.75 and 1.
            float progress = Mathf.Clamp01(loadedCount * 1.0f / totalCount);
            if (progress >= 1)
            {
                // Runs before the final report so the callback sees what it set up. The callback
                // is then dropped, so later completions report nothing.
                OnAllConfigLoadFinish();
            }
            loadCallback?.Invoke(progress, errorMsg);
            if (progress >= 1)
            {
                loadCallback = null;
            }
        }

        protected virtual void OnAllConfigLoadFinish()
        {
        }
        public delegate void ConfigLoadCallback(float progress, string errorMsg);
    }
}
