/*
 * An Addressables asset bundle provider that loads bundles from file with LoadFromFileAsync and
 * shares each bundle per path through static dictionaries. A request for a path that is already
 * loaded completes at once with the cached bundle, and a request for a path that is still loading
 * subscribes to the operation in flight. Otherwise a new load starts and is recorded as loading.
 * When a load completes, its entry moves from loading to loaded, unless Clear has moved it to
 * canceled, in which case the bundle is unloaded and the request fails.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ExtensionMethods;
using UnityEngine.ResourceManagement.Util;
using UnityEngine.Assertions;
using UnityEngine.Scripting;
using AsyncOperation = UnityEngine.AsyncOperation;

//原版源码详见https://answers.unity.com/questions/1575046/how-to-unload-assets-properly.html
namespace Fenleno.ResManagement
{
    /// <summary>
    /// Entry for a load in flight; Clear sets m_Canceled, but the completion code decides
    /// cancellation by dictionary membership rather than by this flag.
    /// </summary>
    public class LoadingAssetBundle
    {
        public AsyncOperation m_RequestOperation;
        public bool m_Canceled;
    }

    /// <summary>
    /// One instance is created per Provide call, so several instances can hold the same shared
    /// AssetBundle object.
    /// </summary>
    internal class AssetBundleResource : IAssetBundleResource
    {
        AssetBundle m_AssetBundle;
        DownloadHandlerAssetBundle m_downloadHandler;
        AsyncOperation m_RequestOperation;
        ProvideHandle m_ProvideHandle;
        AssetBundleRequestOptions m_Options;
        string m_AssetBundlePath;

        /// <summary>
        /// Progress callback; it reports 0 until an operation exists, which includes the case where
        /// the bundle came straight from the loaded cache.
        /// </summary>
        float PercentComplete()
        {
            if (m_RequestOperation == null)
                return 0.0f;
            return m_RequestOperation.progress;
        }

        /// <summary>
        /// When a download handler holds the bundle, the bundle is taken once and the handler is
        /// disposed; later calls return the stored bundle.
        /// </summary>
        public AssetBundle GetAssetBundle()
        {
            if (m_AssetBundle == null && m_downloadHandler != null)
            {
                m_AssetBundle = m_downloadHandler.assetBundle;
                m_downloadHandler.Dispose();
                m_downloadHandler = null;
            }
            return m_AssetBundle;
        }

        /// <summary>
        /// Resets all per-load state; m_Options is null when the location data is not
        /// AssetBundleRequestOptions, which leads to a CRC of 0 below.
        /// </summary>
        internal void Start(ProvideHandle provideHandle)
        {
            m_AssetBundle = null;
            m_downloadHandler = null;
            m_ProvideHandle = provideHandle;
            m_Options = m_ProvideHandle.Location.Data as AssetBundleRequestOptions;
            m_RequestOperation = null;

            provideHandle.SetProgressCallback(PercentComplete);
            BeginOperation();
        }

        //修改自原版AssetBundleProvider
        void BeginOperation()
        {
            // The transformed internal id is the file path and the key for all three static
            // dictionaries.
            m_AssetBundlePath = m_ProvideHandle.ResourceManager.TransformInternalId(m_ProvideHandle.Location);
            if (FenlenoAssetBundleProvider.loadedAssetBundleDict.TryGetValue(m_AssetBundlePath, out AssetBundle loadedAssetBundle))
            {
                m_AssetBundle = loadedAssetBundle;
                // Completes synchronously, reporting success only if the cached bundle is
                // non-null.
                m_ProvideHandle.Complete<AssetBundleResource>(this, m_AssetBundle != null, null);
                return;
            }
            if (FenlenoAssetBundleProvider.loadingAssetBunldeDict.TryGetValue(m_AssetBundlePath, out LoadingAssetBundle loadingAssetBundle))
            {
                // Joins the existing load instead of opening the same file again; each waiter gets
                // its own completion callback on the shared operation.
                m_RequestOperation = loadingAssetBundle.m_RequestOperation;
                m_RequestOperation.completed += LocalRequestOperationCompleted;
                return;
            }
            // A CRC of 0 gives 0; any other CRC maps to crc % 20 + 1, a value from 1 to 20, so a
            // CRC of 45 gives 5 + 1 = 6. It is passed as the third LoadFromFileAsync argument,
            // which Unity defines as a byte offset into the file.
            uint crc = m_Options == null ? 0 : m_Options.Crc;
            //这里索引固定最大20
            uint encriptByte = (uint)((crc == 0) ? 0 : ((crc % FenlenoAssetBundleProvider.ENCRIPT_CODE) + 1));
            m_RequestOperation = AssetBundle.LoadFromFileAsync(m_AssetBundlePath, crc, encriptByte);
            m_RequestOperation.completed += LocalRequestOperationCompleted;
            // Registering the load lets concurrent requests for the same path find it in the
            // branch above.
            FenlenoAssetBundleProvider.loadingAssetBunldeDict.Add(m_AssetBundlePath, new LoadingAssetBundle() { m_RequestOperation = m_RequestOperation });
        }

        //修改自原版AssetBundleProvider
        void LocalRequestOperationCompleted(AsyncOperation op)
        {
            // Runs once for each waiter on the operation; the first one moves the path out of the
            // loading dictionary, and later ones find it in neither loading nor canceled.
            m_AssetBundle = (op as AssetBundleCreateRequest).assetBundle;
            if (FenlenoAssetBundleProvider.loadingAssetBunldeDict.TryGetValue(m_AssetBundlePath, out LoadingAssetBundle loadingAssetBundle))
            {
                FenlenoAssetBundleProvider.loadingAssetBunldeDict.Remove(m_AssetBundlePath);
            }
            else if (FenlenoAssetBundleProvider.canceledAssetBunldeDict.TryGetValue(m_AssetBundlePath, out LoadingAssetBundle canceledAssetBundle))
            {
                Debug.LogWarning("Canceled assetbundle load completed:" + m_AssetBundlePath);
                FenlenoAssetBundleProvider.canceledAssetBunldeDict.Remove(m_AssetBundlePath);
                if (m_AssetBundle != null)
                    m_AssetBundle.Unload(false);
                m_AssetBundle = null;
            }
            // The ContainsKey check is needed because every waiter on a shared operation reaches
            // this line, but only the first may add the entry.
            if (m_AssetBundle != null && !FenlenoAssetBundleProvider.loadedAssetBundleDict.ContainsKey(m_AssetBundlePath))
            {
                FenlenoAssetBundleProvider.loadedAssetBundleDict.Add(m_AssetBundlePath, m_AssetBundle);
            }
            // Reports failure when the load returned no bundle or the load had been canceled.
            m_ProvideHandle.Complete<AssetBundleResource>(this, m_AssetBundle != null, null);
        }

        /// <summary>
        /// Unload(true) also destroys the objects loaded from the bundle; the static dictionaries
        /// are left unchanged here.
        /// </summary>
        public void Unload()
        {
            if (m_AssetBundle != null)
            {
                m_AssetBundle.Unload(true);
                m_AssetBundle = null;
            }

            if (m_downloadHandler != null)
            {
                m_downloadHandler.Dispose();
                m_downloadHandler = null;
            }
            m_RequestOperation = null;
        }
    }

    [DisplayName("Fenleno AssetBundle Provider")]
    public class FenlenoAssetBundleProvider : AssetBundleProvider
    {
        /// <summary>
        /// Modulus used to derive the LoadFromFileAsync third argument from the CRC.
        /// </summary>
        public const int ENCRIPT_CODE = 20;
        /// <summary>
        /// All three dictionaries are static, so they are shared by every provider instance and
        /// keyed by the transformed internal id.
        /// </summary>
        public static Dictionary<string, AssetBundle> loadedAssetBundleDict = new Dictionary<string, AssetBundle>();
        public static Dictionary<string, LoadingAssetBundle> loadingAssetBunldeDict = new Dictionary<string, LoadingAssetBundle>();
        public static Dictionary<string, LoadingAssetBundle> canceledAssetBunldeDict = new Dictionary<string, LoadingAssetBundle>();

        /// <summary>
        /// Unload(false) keeps assets already taken from each bundle alive, and each failure is
        /// only logged so the remaining bundles are still unloaded. Loads in flight are moved to
        /// canceled, so their completion unloads the result instead of caching it.
        /// </summary>
        public static void Clear()
        {
            foreach (AssetBundle assetBundle in loadedAssetBundleDict.Values)
            {
                try
                {
                    assetBundle.Unload(false);
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                }
            }
            foreach (var pair in loadingAssetBunldeDict)
            {
                pair.Value.m_Canceled = true;
                canceledAssetBunldeDict.Add(pair.Key, pair.Value);
            }
            loadedAssetBundleDict.Clear();
            loadingAssetBunldeDict.Clear();
        }

        /// <summary>
        /// Each call creates a fresh resource object that completes the handle itself, either at
        /// once or when the file load finishes.
        /// </summary>
        public override void Provide(ProvideHandle providerInterface)
        {
            new AssetBundleResource().Start(providerInterface);
        }
    }
}
