/*
 * Wraps Addressables asset and scene loading with a per-key cache. Init hooks Unity's scene-loaded
 * event, installs a path rewrite that prefers downloaded copies of streaming-assets files, and
 * loads a content catalog. LoadAsync merges requests by key: the first starts an operation tracked
 * in loadingAssetDic and loadingAssetHandleDic, and later ones only queue callbacks.
 * OnLoadAssetCompleted moves successful loads into cachedAssetDic and the current-scene set, then
 * runs every queued callback. LoadScene moves the current-scene set into the previous-scene set,
 * so ReleaseSceneAssets can free entries by timing and scene address. Init must run first, because
 * it creates the dictionaries.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Fenleno.Utils;
using UnityEngine;
using UnityEngine.UI;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.ResourceManagement.Util;
using Fenleno.IO;
using Fenleno.ResManagement;

/// <summary>
/// 资源管理器
/// </summary>
public class ResMgr : Singleton<ResMgr>
{
    /// <summary>
    /// State for one key: the handle that owns the loaded asset, the callbacks and params queued
    /// while it loads (kept index-aligned), and the scene and timing that ReleaseSceneAssets
    /// checks.
    /// </summary>
    public class HostedAsset
    {
        /// <summary>
        /// Any matches every scene address in ReleaseSceneAssets; Null keeps the entry out of the
        /// scene sets, so only ReleaseAsset or a full clear frees it.
        /// </summary>
        public const string RELEASE_SCENE_ANY = "Any";
        public const string RELEASE_SCENE_NULL = "Null";
        public string key;
        public AsyncOperationHandle handle;
        public List<Delegate> callbackList;     
        public List<object> callbackParamList;
        public string assetReleaseScene = RELEASE_SCENE_NULL;
        public AssetReleaseTiming assetReleaseTiming = AssetReleaseTiming.SceneOnEnter;
    }

    public enum AssetReleaseTiming{
        SceneOnExit,    //该资源应当在场景退出时释放
        SceneOnEnter,   //该资源应当在进入一个new场景时释放
    }
    
    /// <summary>
    /// errorMsg is null on success and also when starting the load threw; param is the caller's
    /// value passed back unchanged.
    /// </summary>
    public delegate void LoadAssetDelegate<T>(T asset, string errorMsg, object param);

    private bool initFlag = false;
    private Action reloadCatalogCallback;
    /// <summary>
    /// Memo for MyCustomTransformFunc from original internal id to rewritten id; Clear empties it
    /// so a reload checks the files again.
    /// </summary>
    private Dictionary<string, string> cachedPathDic;
    /// <summary>
    /// Keyed by asset key so that a second request for a key still loading joins the pending entry.
    /// </summary>
    private Dictionary<string, HostedAsset> loadingAssetDic;
    /// <summary>
    /// Keyed by handle hash code, because the completion callback receives only the handle.
    /// </summary>
    private Dictionary<int, HostedAsset> loadingAssetHandleDic;
    private HashSet<string> loadedAssetKeys;
    private Dictionary<string, HostedAsset> cachedAssetDic;
    /// <summary>
    /// Holds the entries whose loaded result is a Sprite, so they can be released as a group.
    /// </summary>
    private Dictionary<string, HostedAsset> cachedSpriteAssetDic;
    /// <summary>
    /// Holds the previous scene's entries, filled by LoadScene; ReleaseSceneAssets with
    /// SceneOnEnter scans it.
    /// </summary>
    private Dictionary<string, HostedAsset> preSceneAssetDic;
    private Dictionary<string, HostedAsset> curSceneAssetDic;
    private Action<string> sceneLoadFinishCallback;
    private Action sceneActivateFinishCallback;
    private Action onAssetsWillClearCallback;

    /// <summary>
    /// Later calls only invoke callback and return false. The first call returns true at once, and
    /// its callback runs after the catalog finishes loading.
    /// </summary>
    public bool Init(Action callback, string resVersion)
    {
        if (initFlag)
        {
            callback?.Invoke();
            return false;
        }
        initFlag = true;
        
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoadFinish;
        Addressables.InternalIdTransformFunc = MyCustomTransformFunc;
        cachedPathDic = new Dictionary<string, string>();
        cachedAssetDic = new Dictionary<string, HostedAsset>();
        cachedSpriteAssetDic = new Dictionary<string, HostedAsset>();
        curSceneAssetDic = new Dictionary<string, HostedAsset>();
        preSceneAssetDic = new Dictionary<string, HostedAsset>();
        loadingAssetDic = new Dictionary<string, HostedAsset>();
        loadingAssetHandleDic = new Dictionary<int, HostedAsset>();
        // Must come after the dictionaries are created: catalog loading calls
        // MyCustomTransformFunc, which uses cachedPathDic without a null check.
        ReloadCatalog(callback, resVersion);
        return true;
    }

    public bool IsInited()
    {
        return initFlag;
    }

    /// <summary>
    /// 清空所有缓存
    /// </summary>
    public void Clear()
    {
        // Runs before any cache is emptied, so the listener still sees the loaded state.
        onAssetsWillClearCallback?.Invoke();
        
        cachedPathDic?.Clear();
        loadingAssetDic?.Clear();
        loadingAssetHandleDic?.Clear();
        
        if (loadedAssetKeys != null)
        {
            Addressables.ClearDependencyCacheAsync(loadedAssetKeys);
            loadedAssetKeys.Clear();
        }
        
        // Each cached handle is released through Addressables before the tracking dictionaries are
        // emptied.
        ReleaseAllCachedAssets();
        FenlenoAssetBundleProvider.Clear();
    }

    public void SetOnAssetsWillClearCallback(Action callback)
    {
        onAssetsWillClearCallback = callback;
    }

    /// <summary>
    /// 资源路径替换函数，用于修改利用addressable加载的资源路径
    /// </summary>
    /// <param name="location"></param>
    /// <returns></returns>
    string MyCustomTransformFunc(IResourceLocation location)
    {
        if (cachedPathDic.TryGetValue(location.InternalId, out var newInternalId))
        {
            return newInternalId;
        }

        // For a streaming-assets location, a file at DownloadResPath/PrimaryKey takes priority if
        // it exists; otherwise the id is kept as is.
        if (FileTool.IsStreamingAssetsPath(location.InternalId))
        {
            string checkPath = Singleton<UpdateMgr>.Instance.DownloadResPath + "/" + location.PrimaryKey;
            if (File.Exists(checkPath))
            {
                newInternalId = checkPath;
            }
            else
            {
                newInternalId = location.InternalId;
            }
        }
        else
        {
            newInternalId = location.InternalId;
        }
        
        // Cannot collide, because a hit for this id returned above.
        cachedPathDic.Add(location.InternalId, newInternalId);
        return newInternalId;
    }

    /// <summary>
    /// 重新加载catalog
    /// </summary>
    public void ReloadCatalog(Action callback, string resVersion)
    {
        // Releases every cached asset and empties the path memo, so locations from the new catalog
        // are rewritten again.
        Clear();
        string catalogPath = GetDownloadedCatalogPath(resVersion);
        Debug.Log($"ReloadCatalog path:{catalogPath}");
        // Without a downloaded catalog for this version, the catalog packaged with the build is
        // used.
        if (!File.Exists(catalogPath))
        {
            catalogPath = Addressables.RuntimePath + "/catalog.json";
            Debug.Log($"ReloadCatalog file does not exists, start to load catalog from package:\n{catalogPath}");
        }
        else
        {
            Debug.Log($"ReloadCatalog file exists, start to load catalog");
        }

        // Only one pending callback is stored; a second reload before completion replaces it.
        reloadCatalogCallback = callback;
        Addressables.LoadContentCatalogAsync(catalogPath).Completed += OnCatalogLoadCompleted;
    }

    /// <summary>
    /// Equal versions are valid at once. Otherwise both catalog_update_&lt;version&gt;.json and its
    /// .hash file must exist in the download folder.
    /// </summary>
    public bool IsResVersionValid(string curResVersion, string buildResVersion)
    {
        if (curResVersion == buildResVersion)
        {
            return true;
        }

        string catalogPath = GetDownloadedCatalogPath(curResVersion);
        if (!File.Exists(catalogPath))
        {
            return false;
        }
        
        string hashFilePath = catalogPath.Replace(".json", ".hash");
        if (!File.Exists(hashFilePath))
        {
            return false;
        }

        return true;
    }

    public string GetDownloadedCatalogPath(string resVersion)
    {
        return Singleton<UpdateMgr>.Instance.DownloadResPath + "/catalog_update_" + resVersion + ".json";
    }
    
    private void OnCatalogLoadCompleted(AsyncOperationHandle<IResourceLocator> obj)
    {
        List<IResourceLocator> backupLocators = new List<IResourceLocator>();
        backupLocators.AddRange(Addressables.ResourceLocators);
        // Locators registered before the new catalogue are dropped, so keys resolve only through
        // it and anything added after it. A failed load has no locator here, so all are kept.
        int index = Math.Max(0, backupLocators.IndexOf(obj.Result));
        // Example: locators [A, B, New, C] give index 2, so only [New, C] are re-added, in that
        // order.
        backupLocators = backupLocators.GetRange(index, backupLocators.Count - index);
        Addressables.ClearResourceLocators();
        foreach(var eachLocator in backupLocators)
        {
            Addressables.AddResourceLocator(eachLocator);
        }
        reloadCatalogCallback?.Invoke();
        // Cleared so that a later catalog completion does not run the same callback again.
        reloadCatalogCallback = null;
    }

    /// <summary>
    /// Renames the downloaded catalog and hash to the names for resVersion. The source is
    /// catalog_update.json if present, otherwise the previous version's files. Any existing target
    /// is deleted first. Each failure is logged and the remaining steps still run.
    /// </summary>
    public void OnResUpdateWillFinish(string preResVersion, string resVersion)
    {
        //旧下载文件：catalog_update.json、catalog_update.hash
        //新catalog_update_[ResVersion].json   catalog_update_[ResVersion].hash
        string catalogPath = Singleton<UpdateMgr>.Instance.DownloadResPath + "/catalog_update.json";
        if (!File.Exists(catalogPath))
        {
            catalogPath = GetDownloadedCatalogPath(preResVersion);
        }
        
        string newCatalogPath = GetDownloadedCatalogPath(resVersion);
        // The hash path follows whichever catalog path was chosen above.
        string hashPath = catalogPath.Replace(".json", ".hash");
        string newHashPath = newCatalogPath.Replace(".json", ".hash");
        
        if (File.Exists(catalogPath))
        {
            try
            {
                if (File.Exists(newCatalogPath))
                {
                    // File.Move throws if the destination exists, so an existing target is removed
                    // first.
                    File.Delete(newCatalogPath);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Delete:{newCatalogPath} Exception:{e.Message}\n{e.StackTrace}");
            }

            try
            {
                File.Move(catalogPath, newCatalogPath);
            }
            catch (Exception e)
            {
                Debug.LogError($"Move:{catalogPath} -> {newCatalogPath} Exception:{e.Message}\n{e.StackTrace}");
            }
        }
        else
        {
            Debug.LogError($"Download CatalogPath Not Exists:{catalogPath}");
        }
        
        // Handled apart from the catalog, so a missing catalog does not stop the hash rename.
        if (File.Exists(hashPath))
        {
            try
            {
                if (File.Exists(newHashPath))
                {
                    File.Delete(newHashPath);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Delete:{newHashPath} Exception:{e.Message}\n{e.StackTrace}");
            }

            try
            {
                File.Move(hashPath, newHashPath);
            }
            catch (Exception e)
            {
                Debug.LogError($"Move:{hashPath} -> {newHashPath} Exception:{e.Message}\n{e.StackTrace}");
            }
        }
        else
        {
            Debug.LogError($"Download CatalogPath Not Exists:{hashPath}");
        }
    }

    /// <summary>
    /// 根据资源引用异步加载资源
    /// </summary>
    /// <param name="reference"></param>
    /// <param name="callback"></param>
    /// <param name="param">用于回调函数，传递不在该资源作用域内的某一变量</param>
    /// <typeparam name="T"></typeparam>
    public void LoadAsync<T>(AssetReference reference, LoadAssetDelegate<T> callback, object param = null, string assetReleaseScene = HostedAsset.RELEASE_SCENE_ANY, AssetReleaseTiming assetReleaseTiming = AssetReleaseTiming.SceneOnExit) where  T:UnityEngine.Object
    {
        // RuntimeKey is an object; only string keys can use the cache, and any other key reports
        // an error carrying the asset GUID.
        string key = reference.RuntimeKey as string;
        if (!string.IsNullOrEmpty(key))
        {
            if (!cachedAssetDic.TryGetValue(key, out var cachedAsset))
            {
                if (loadingAssetDic.TryGetValue(key, out var loadingAsset))
                {
                    // Joins the load already running for this key; this callback runs when that
                    // operation completes.
                    loadingAsset.callbackList.Add(callback);
                    loadingAsset.callbackParamList.Add(param);
                }
                else
                {
                    try
                    {
                        var op = reference.LoadAssetAsync<T>();
                        
                        op.Completed += OnLoadAssetCompleted;
                        loadingAsset = new HostedAsset()
                        {
                            key = key,
                            handle = op,
                            callbackList = new List<Delegate>() { callback },
                            callbackParamList = new List<object>() { param },
                            assetReleaseScene = assetReleaseScene,
                            assetReleaseTiming = assetReleaseTiming
                        };
                        // Recorded under both the key and the handle hash code;
                        // OnLoadAssetCompleted needs the handle entry to find it.
                        AddLoadingAsset(loadingAsset);
                    }
                    catch (Exception e)
                    {
                        // The caller gets a null asset and a null error message, and nothing is
                        // recorded, so the next request tries again.
                        Debug.LogError(e.StackTrace);
                        callback?.Invoke(null, null, param);
                    }
                }
            }
            else
            {
                // A cache hit calls back synchronously and joins the current scene's set, so
                // ReleaseSceneAssets with SceneOnEnter keeps it. The cast throws if the key was
                // first loaded as a different type.
                if (cachedAsset.assetReleaseScene != HostedAsset.RELEASE_SCENE_NULL && curSceneAssetDic.ContainsKey(key) == false)
                {
                    curSceneAssetDic.Add(key, cachedAsset);
                }
                callback?.Invoke((T)cachedAsset.handle.Result, null, param);
            }
        }else
        {
            callback?.Invoke(default(T), "RuntimeKey is not string, guid:" + reference.AssetGUID, param);
        }
    }

    /// <summary>
    /// 根据资源地址异步加载资源
    /// </summary>
    /// <param name="address"></param>
    /// <param name="callback"></param>
    /// <param name="param">用于回调函数，传递不在该资源作用域内的某一变量</param>
    /// <typeparam name="T"></typeparam>
    public void LoadAsync<T>(string address, LoadAssetDelegate<T> callback, object param = null, string assetReleaseScene = HostedAsset.RELEASE_SCENE_ANY, AssetReleaseTiming assetReleaseTiming = AssetReleaseTiming.SceneOnExit) where  T:UnityEngine.Object
    {
        // Same flow as the reference overload, with the address used directly as the cache key.
        if (!cachedAssetDic.TryGetValue(address, out var cachedAsset))
        {
            if (loadingAssetDic.TryGetValue(address, out var loadingAsset))
            {
                loadingAsset.callbackList.Add(callback);
                loadingAsset.callbackParamList.Add(param);
            }
            else
            {
                try
                {
                    var op = Addressables.LoadAssetAsync<T>(address);
                    op.Completed += OnLoadAssetCompleted;
                    loadingAsset = new HostedAsset()
                    {
                        key = address,
                        handle = op,
                        callbackList = new List<Delegate>() { callback },
                        callbackParamList = new List<object>() { param },
                        assetReleaseScene = assetReleaseScene,
                        assetReleaseTiming = assetReleaseTiming
                    };
                    AddLoadingAsset(loadingAsset);
                }
                catch (Exception e)
                {
                    Debug.LogError("LoadAsync:" + address + "  Exception:" + e.StackTrace);
                    callback?.Invoke(null, null, param);
                }
            }
        }
        else
        {
            // A cache hit calls back synchronously.
            if (cachedAsset.assetReleaseScene != HostedAsset.RELEASE_SCENE_NULL && curSceneAssetDic.ContainsKey(address) == false)
            {
                curSceneAssetDic.Add(address, cachedAsset);
            }
            callback?.Invoke((T)cachedAsset.handle.Result, null, param);
        }
    }

    /// <summary>
    /// Optionally hides the image by setting alpha to 0 until the sprite arrives, then restores the
    /// color. If the load fails, the image keeps alpha 0.
    /// </summary>
    public void LoadSpriteAsync(string address, Image image, bool isHideImageBeforeLoadFinish = true, LoadAssetDelegate<Sprite> callback = null, object param = null, string assetReleaseScene = HostedAsset.RELEASE_SCENE_ANY, AssetReleaseTiming assetReleaseTiming = AssetReleaseTiming.SceneOnExit)
    {
        var originColor = Color.white;
        // The implicit bool of a Unity Object is false for destroyed objects, so a destroyed image
        // is left alone.
        if (isHideImageBeforeLoadFinish && image && image.gameObject)
        {
            originColor = image.color;
            // An image that started fully transparent is restored with alpha 1; otherwise a
            // successful load would leave it invisible.
            if (originColor.a == 0)
            {
                originColor.a = 1;
            }
            
            Color hideColor = image.color;
            hideColor.a = 0;
            image.color = hideColor;
        }

        LoadAsync<Sprite>(address, (asset, errorMsg, param2) =>
        {
            // Checked again because the image may be destroyed while the load runs.
            if (asset && image && image.gameObject)
            {
                image.sprite = asset;
                
                if (isHideImageBeforeLoadFinish)
                {
                    image.color = originColor;
                }
            }

            callback?.Invoke(asset, errorMsg, param2);
        }, param, assetReleaseScene, assetReleaseTiming);
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key; both callers check loadingAssetDic first.
    /// </summary>
    protected void AddLoadingAsset(HostedAsset loadingAsset)
    {
        loadingAssetDic.Add(loadingAsset.key, loadingAsset);
        loadingAssetHandleDic.Add(loadingAsset.handle.GetHashCode(), loadingAsset);
    }
    
    /// <summary>
    /// 异步加载结果
    /// </summary>
    /// <param name="handle"></param>
    /// <typeparam name="T"></typeparam>
    private void OnLoadAssetCompleted<T>(AsyncOperationHandle<T> handle)
    {
        if (loadingAssetHandleDic.TryGetValue(handle.GetHashCode(), out var hostedAsset))
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                // Only successful loads are cached. A failed entry is dropped after its callbacks
                // run, so the next request starts a new load.
                cachedAssetDic.Add(hostedAsset.key, hostedAsset);
                if (hostedAsset.assetReleaseScene != HostedAsset.RELEASE_SCENE_NULL && curSceneAssetDic.ContainsKey(hostedAsset.key) == false)
                {
                    curSceneAssetDic.Add(hostedAsset.key, hostedAsset);
                }
            }

            var asset = handle.Result;
            // A failed load has a null result, and null is not a Sprite, so only loaded sprites
            // are tracked here.
            if (asset is Sprite)
            {
                cachedSpriteAssetDic.Add(hostedAsset.key, hostedAsset);
            }
            
            string errorMsg = handle.Status == AsyncOperationStatus.Succeeded ? null : handle.OperationException.Message;

            for (int i = 0; i < hostedAsset.callbackList.Count; i++)
            {
                // A callback queued with a different type argument fails this as-cast, becomes
                // null and is skipped.
                var callback = hostedAsset.callbackList[i] as LoadAssetDelegate<T>; 
                // Each callback is isolated, so one that throws does not stop the rest.
                try
                {
                    callback?.Invoke(asset, errorMsg, hostedAsset.callbackParamList[i]);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    Debug.LogError(e.StackTrace);
                }
            }
            
            hostedAsset.callbackList.Clear();
            hostedAsset.callbackParamList.Clear();
            loadingAssetHandleDic.Remove(handle.GetHashCode());
            // Removing the entry lets later requests hit the cache or, after a failure, start
            // again.
            if (loadingAssetDic.ContainsKey(hostedAsset.key))
            {
                loadingAssetDic.Remove(hostedAsset.key);
            }
        }
        else
        {
            Debug.LogError("OnLoadAssetCompleted error, can not find loadingAsset");
        }
    }

    /// <summary>
    /// Moves the current-scene set into the previous-scene set and empties the current one. It
    /// stores both callbacks, replacing earlier ones, and starts a Single-mode load with activation
    /// on.
    /// </summary>
    public AsyncOperationHandle LoadScene(string address, Action<string> loadFinishCallback, Action activateFinishCallback)
    {
        if (loadedAssetKeys != null && !loadedAssetKeys.Contains(address))
        {
            loadedAssetKeys.Add(address);
        }
        
        preSceneAssetDic.Clear();
        foreach (var item in curSceneAssetDic)
        {
            preSceneAssetDic.Add(item.Key, item.Value);
        }
        curSceneAssetDic.Clear();
        
        sceneLoadFinishCallback = loadFinishCallback;
        sceneActivateFinishCallback = activateFinishCallback;
        var opHandle = Addressables.LoadSceneAsync(address, UnityEngine.SceneManagement.LoadSceneMode.Single, true);
        opHandle.Completed += OnLoadSceneCompleted;
        return opHandle;
    }

    private void OnSceneLoadFinish(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        // Unity raises sceneLoaded for every scene load, and the stored activate callback is not
        // cleared, so it runs on each one.
        OnActivateSceneCompleted(null);
    }

    private void OnLoadSceneCompleted(AsyncOperationHandle<UnityEngine.ResourceManagement.ResourceProviders.SceneInstance> obj)
    {
        // The message is null when the operation succeeded.
        sceneLoadFinishCallback?.Invoke(obj.OperationException?.Message);
    }

    private void OnActivateSceneCompleted(AsyncOperation obj)
    {
        sceneActivateFinishCallback?.Invoke();
    }

    /// <summary>
    /// Releases the handle only for cached entries, then drops the key from every tracking set;
    /// entries still loading are not touched.
    /// </summary>
    public void ReleaseAsset(string address)
    {
        if (cachedAssetDic.TryGetValue(address, out var hostedAsset))
        {
            Addressables.Release(hostedAsset.handle);
            cachedAssetDic.Remove(address);
        }

        if (cachedSpriteAssetDic.ContainsKey(address))
        {
            cachedSpriteAssetDic.Remove(address);
        }

        if (curSceneAssetDic.ContainsKey(address))
        {
            curSceneAssetDic.Remove(address);
        }

        if (preSceneAssetDic.ContainsKey(address))
        {
            preSceneAssetDic.Remove(address);
        }
    }

    public void ReleaseAsset(AssetReference reference)
    {
        var key = reference.RuntimeKey as string;
        ReleaseAsset(key);
    }

    public void ReleaseAllCachedAssets()
    {
        if (cachedAssetDic != null)
        {
            // The sprite and scene sets hold the same entries as cachedAssetDic, so each handle is
            // released once here and those sets are only cleared.
            foreach (var item in cachedAssetDic.Values)
            {
                Addressables.Release(item.handle);
            }
            cachedAssetDic.Clear();
        }

        if (cachedSpriteAssetDic != null)
        {
            cachedSpriteAssetDic.Clear();
        }

        if (curSceneAssetDic != null)
        {
            curSceneAssetDic.Clear();
        }

        if (preSceneAssetDic != null)
        {
            preSceneAssetDic.Clear();
        }
    }

    public void ReleaseAllCachedSpriteAssets()
    {
        if (cachedSpriteAssetDic != null && cachedSpriteAssetDic.Count > 0)
        {
            // Keys are copied because ReleaseAsset removes them from the dictionary being
            // iterated.
            var keys = new HashSet<string>(cachedSpriteAssetDic.Keys);
            foreach (var key in keys)
            {
                ReleaseAsset(key);
            }
        }
    }
    
    public void PrintCachedAssets()
    {
        foreach (var item in cachedAssetDic)
        {
            Debug.Log("key:"+item.Key+"  value:"+item.Value.handle.DebugName);
        }
    }

    /// <summary>
    /// SceneOnExit scans the current-scene set. SceneOnEnter scans the previous-scene set and skips
    /// keys requested again in the new scene. An entry is released when its timing equals timing
    /// and its scene is Any or equals sceneAddress.
    /// </summary>
    public void ReleaseSceneAssets(string sceneAddress, AssetReleaseTiming timing)
    {
        var sb = Application.isEditor ? new StringBuilder() : null;
        List<string> logList = null;
        var removeKeys = new HashSet<string>();
        int printCount = 0;
        int matchCount = 0;
        var assetDic = timing == AssetReleaseTiming.SceneOnExit ? curSceneAssetDic : preSceneAssetDic;
        foreach (var item in assetDic)
        {
            // Reused keys count toward matchCount but are neither released nor removed.
            if (timing == AssetReleaseTiming.SceneOnEnter && curSceneAssetDic.ContainsKey(item.Key))
            {
                matchCount++;
                continue;
            }

            var asset = item.Value;
            if (asset.assetReleaseTiming == timing)
            {
                if (asset.assetReleaseScene == HostedAsset.RELEASE_SCENE_ANY || asset.assetReleaseScene == sceneAddress)
                {
                    matchCount++;
                    if (sb != null)
                    {
                        printCount++;
                        sb.AppendLine($"Address:{item.Key}  Asset:{(asset.handle.Result != null ? asset.handle.Result : "Null")}");
                        
                        // Every 80 lines the buffer is moved to logList, so no single log message
                        // grows without bound.
                        if (printCount % 80 == 0)
                        {
                            if (logList == null)
                            {
                                logList = new List<string>();
                            }

                            logList.Add(sb.ToString());
                            sb.Length = 0;
                        }
                    }

                    Addressables.Release(asset.handle);
                    removeKeys.Add(item.Key);
                }
            }
        }

        if (sb != null)
        {
            string finalString = $"ReleasePreSceneAssets SceneAddress:{sceneAddress} Timing:{timing} TotalCount:{assetDic.Count} MatchCount:{matchCount} RemoveCount:{removeKeys.Count}";
            if (logList == null)
            {
                sb.Insert(0, finalString + "\n");
                Debug.Log(sb.ToString());
            }
            else
            {
                Debug.Log(finalString);
                for (int i = 0; i < logList.Count; i++)
                {
                    Debug.Log(logList[i]);
                }

                if (sb.Length > 0)
                {
                    Debug.Log(sb.ToString());
                }
            }
        }
        
        // Removal waits until after the loop, because a dictionary cannot change while it is
        // enumerated.
        foreach (var item in removeKeys)
        {
            assetDic.Remove(item);
            if (cachedAssetDic.ContainsKey(item))
            {
                cachedAssetDic.Remove(item);
            }
            
            if (cachedSpriteAssetDic.ContainsKey(item))
            {
                cachedSpriteAssetDic.Remove(item);
            }
        } 
    }

    public static string GetNextVersion(string version)
    {
        var arr = StringTool.SplitToIntArray(version, '.');
        arr[3]++;
        return string.Join<int>(".", arr);
    }
}
