// Stand-in for Unity Addressables (com.unity.addressables / com.unity.resourcemanager): the catalog is a JSON map in
// Assets/StreamingAssets/aa/catalog.json (Addressables.RuntimePath):
//   { "<address>": "<view file, relative to the catalog's folder>",          a prefab (GameObject) or a scene
//     "<address>": {"type": "Sprite" | "AudioClip" | ..., member: value} }   a blank placeholder asset
// Views are read as stubs/UnityEngine/Views.cs describes. Operations complete on a later frame; an unknown
// address fails with InvalidKeyException (logged), and Completed still fires.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public object Key { get; private set; }
        public Type Type { get; private set; }
        public InvalidKeyException(object key, Type type)
            : base("No location found for key '" + key + "' of type " + (type == null ? "any" : type.Name) + " in the loaded catalogs.")
        { Key = key; Type = type; }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID;
        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }
        // The stand-in's catalog keys are addresses, so the reference's key is its address.
        public string AssetGUID { get { return m_AssetGUID; } }
        public virtual object RuntimeKey { get { return m_AssetGUID ?? ""; } }
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() { return Addressables.LoadAssetAsync<TObject>(RuntimeKey); }
        public override string ToString() { return "[" + m_AssetGUID + "]"; }
    }

    public static class Addressables
    {
        static readonly List<IResourceLocator> s_Locators = new List<IResourceLocator>();
        static readonly Dictionary<string, (object asset, int refs)> s_Assets = new Dictionary<string, (object, int)>();
        internal static readonly ResourceManager s_ResourceManager = new ResourceManager();

        public static string RuntimePath { get { return Application.streamingAssetsPath + "/aa"; } }
        public static Func<IResourceLocation, string> InternalIdTransformFunc { get; set; }
        public static IEnumerable<IResourceLocator> ResourceLocators { get { return s_Locators; } }

        /// <summary>
        /// localCatalogHash and remoteCatalogLocation are ignored here, whereas Addressables keeps
        /// them with the locator for its catalog update checks.
        /// </summary>
        public static void AddResourceLocator(IResourceLocator locator, string localCatalogHash = null, IResourceLocation remoteCatalogLocation = null)
        {
            s_Locators.Add(locator);
        }
        public static void ClearResourceLocators() { s_Locators.Clear(); }

        // Loads RuntimePath/catalog.json unless a catalog is loaded already.
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            var op = new StandInOperation("InitializeAsync");
            StandIn.Views.Schedule(() =>
            {
                if (s_Locators.Count > 0) op.Finish(s_Locators[0], null);
                else
                {
                    try { var l = ReadCatalog(RuntimePath + "/catalog.json"); s_Locators.Add(l); op.Finish(l, null); }
                    catch (Exception e) { op.Finish(null, e); }
                }
                return true;
            });
            return new AsyncOperationHandle<IResourceLocator>(op);
        }

        /// <summary>
        /// providerSuffix is ignored here, whereas Addressables appends it to the provider IDs of
        /// the catalog it loads.
        /// </summary>
        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath, string providerSuffix = null)
        {
            var op = new StandInOperation("LoadContentCatalogAsync " + catalogPath);
            StandIn.Views.Schedule(() =>
            {
                try { var l = ReadCatalog(catalogPath); s_Locators.Add(l); op.Finish(l, null); }
                catch (Exception e) { op.Finish(null, e); }
                return true;
            });
            return new AsyncOperationHandle<IResourceLocator>(op);
        }

        static IResourceLocator ReadCatalog(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("Catalog not found: " + path, path);
            var json = (JObject)StandIn.Views.ReadFile(path);
            string dir = path.Replace('\\', '/');
            dir = dir.Substring(0, Math.Max(0, dir.LastIndexOf('/')));
            var locator = new CatalogLocator();
            foreach (var p in json.Properties())
            {
                if (p.Value.Type == JTokenType.String)
                    locator.m_Locations[p.Name] = new ResourceLocation(p.Name, dir + "/" + (string)p.Value, typeof(GameObject), null);
                else if (p.Value is JObject o)
                {
                    var type = StandIn.Views.FindType((string)o["type"], typeof(Object));
                    if (type == null) throw new FormatException("Catalog " + path + ": unknown type " + o["type"] + " for " + p.Name);
                    locator.m_Locations[p.Name] = new ResourceLocation(p.Name, p.Name, type, o);
                }
            }
            Debug.Log("[StandIn] catalog " + path + ": " + locator.m_Locations.Count + " addresses");
            return locator;
        }

        static string Key(object key)
        {
            if (key is AssetReference r) key = r.RuntimeKey;
            return key as string;
        }

        static IResourceLocation Locate(object key, Type type)
        {
            foreach (var l in s_Locators)
                if (l.Locate(key, type, out var locs) && locs.Count > 0) return locs[0];
            return null;
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string k = Key(key);
            var op = new StandInOperation(k ?? key?.ToString());
            StandIn.Views.Schedule(() =>
            {
                try
                {
                    var asset = Acquire(k, typeof(TObject));
                    op.m_Release = () => ReleaseAsset(k);
                    op.Finish(asset, null);
                }
                catch (Exception e) { op.Finish(null, e); }
                return true;
            });
            return new AsyncOperationHandle<TObject>(op);
        }

        // Builds (once) and returns the asset at key; each call holds one reference.
        static object Acquire(string key, Type type)
        {
            var loc = key == null ? null : Locate(key, type);
            if (loc == null) throw new InvalidKeyException(key, type);
            string cacheKey = loc.PrimaryKey;
            if (s_Assets.TryGetValue(cacheKey, out var held) && !(held.asset is Object o0 && !o0))
            {
                s_Assets[cacheKey] = (held.asset, held.refs + 1);
                return held.asset;
            }
            object asset;
            var rl = (ResourceLocation)loc;
            if (rl.ResourceType == typeof(GameObject))
            {
                string file = s_ResourceManager.TransformInternalId(loc);
                if (!File.Exists(file)) throw new FileNotFoundException("View not found for " + key + ": " + file, file);
                asset = StandIn.Views.BuildPrefab(StandIn.Views.ReadFile(file), file);
            }
            else asset = StandIn.Views.CreateAsset(rl.ResourceType, Path.GetFileNameWithoutExtension(key), (JObject)rl.Data, key);
            s_Assets[cacheKey] = (asset, 1);
            return asset;
        }

        static void ReleaseAsset(string key)
        {
            if (key == null || !s_Assets.TryGetValue(key, out var held)) return;
            if (held.refs > 1) { s_Assets[key] = (held.asset, held.refs - 1); return; }
            s_Assets.Remove(key);
            if (held.asset is GameObject go) Object.Destroy(go);
        }

        // For the view reader: a prefab or asset referenced from a view, loaded at once (a dependency, never released).
        // Art and data assets not in the catalog are blank placeholders named after their address.
        internal static object StandInLoadSync(string address, Type type)
        {
            if (s_Locators.Count == 0 && File.Exists(RuntimePath + "/catalog.json")) s_Locators.Add(ReadCatalog(RuntimePath + "/catalog.json"));
            if (type != typeof(GameObject) && Locate(address, type) == null)
                return StandIn.Views.CreateAsset(type, Path.GetFileNameWithoutExtension(address), null, address);
            return Acquire(address, type);
        }

        /// <summary>
        /// activateOnLoad and priority are ignored here, so the scene is active as soon as the
        /// operation completes; in Addressables, activateOnLoad false holds the loaded scene back
        /// until SceneInstance.ActivateAsync is called.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            string k = Key(key);
            var op = new StandInOperation(k);
            StandIn.Views.Schedule(() =>
            {
                try
                {
                    var loc = k == null ? null : Locate(k, typeof(SceneInstance));
                    if (loc == null) throw new InvalidKeyException(k, typeof(SceneInstance));
                    string file = s_ResourceManager.TransformInternalId(loc);
                    if (!File.Exists(file)) throw new FileNotFoundException("Scene view not found for " + k + ": " + file, file);
                    var scene = SceneManager.Load(Path.GetFileNameWithoutExtension(k), file, loadMode);
                    op.Finish(new SceneInstance { m_Scene = scene }, null);
                }
                catch (Exception e) { op.Finish(null, e); }
                return true;
            });
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        public static void Release(AsyncOperationHandle handle) { handle.m_Op?.Release(); }

        // Nothing is downloaded or cached by the stand-in.
        public static void ClearDependencyCacheAsync(IEnumerable keys) { }

        internal static void StandInReset()
        {
            s_Locators.Clear();
            s_Assets.Clear();
            InternalIdTransformFunc = null;
        }

        sealed class CatalogLocator : IResourceLocator
        {
            internal readonly Dictionary<string, IResourceLocation> m_Locations = new Dictionary<string, IResourceLocation>();
            public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
            {
                locations = null;
                if (!(key is string s) || !m_Locations.TryGetValue(s, out var loc)) return false;
                // A view is a prefab (GameObject) or a scene; a placeholder matches its own type.
                bool ok = type == null || type == typeof(object) ? true
                    : type == typeof(SceneInstance) ? loc.ResourceType == typeof(GameObject)
                    : type.IsAssignableFrom(loc.ResourceType);
                if (!ok) return false;
                locations = new List<IResourceLocation> { loc };
                return true;
            }
        }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        // Applies Addressables.InternalIdTransformFunc, as the providers do before reading a location.
        public string TransformInternalId(IResourceLocation location)
        {
            var f = AddressableAssets.Addressables.InternalIdTransformFunc;
            return f == null ? location.InternalId : f(location);
        }
    }
}

namespace UnityEngine.ResourceManagement.Util { internal static class StandInNamespace { } }
namespace UnityEngine.ResourceManagement.ExtensionMethods { internal static class StandInNamespace { } }
namespace UnityEngine.ResourceManagement.Exceptions { internal static class StandInNamespace { } }

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        object Data { get; }
        string PrimaryKey { get; }
        Type ResourceType { get; }
    }

    public class ResourceLocation : IResourceLocation
    {
        public ResourceLocation(string primaryKey, string internalId, Type resourceType, object data)
        {
            PrimaryKey = primaryKey; InternalId = internalId; ResourceType = resourceType; Data = data;
        }
        public string InternalId { get; private set; }
        public object Data { get; private set; }
        public string PrimaryKey { get; private set; }
        public Type ResourceType { get; private set; }
        public override string ToString() { return InternalId; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal Scene m_Scene;
    }

    public interface IAssetBundleResource
    {
        AssetBundle GetAssetBundle();
    }

    public class AssetBundleRequestOptions
    {
        public uint Crc { get; set; }
    }

    public struct ProvideHandle
    {
        readonly IResourceLocation m_Location;
        readonly Action<object, bool, Exception> m_Complete;
        readonly Action<Func<float>> m_Progress;

        internal ProvideHandle(IResourceLocation location, Action<object, bool, Exception> complete, Action<Func<float>> progress)
        {
            m_Location = location; m_Complete = complete; m_Progress = progress;
        }

        public IResourceLocation Location { get { return m_Location; } }
        public ResourceManager ResourceManager { get { return AddressableAssets.Addressables.s_ResourceManager; } }
        public void SetProgressCallback(Func<float> callback) { m_Progress?.Invoke(callback); }
        public void Complete<T>(T result, bool status, Exception exception) { m_Complete?.Invoke(result, status, exception); }
    }

    public abstract class ResourceProviderBase
    {
        public abstract void Provide(ProvideHandle provideHandle);
    }

    // The stand-in ships no asset bundles (views are read instead), so the plain provider has nothing to open.
    public class AssetBundleProvider : ResourceProviderBase
    {
        public override void Provide(ProvideHandle providerInterface)
        {
            // Every request completes with a failed status here, whereas Addressables' provider
            // loads the bundle at the location's internal id.
            providerInterface.Complete<object>(null, false, new NotSupportedException("No asset bundles in the stand-in: " + providerInterface.Location?.InternalId));
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

    // One asynchronous Addressables operation, shared by its typed and untyped handles.
    internal sealed class StandInOperation
    {
        internal object m_Result;
        internal Exception m_Exception;
        internal AsyncOperationStatus m_Status;
        internal bool m_Done, m_Released;
        internal readonly string m_DebugName;
        internal Action m_Release;
        readonly List<(Delegate key, Action call)> m_Completed = new List<(Delegate, Action)>();

        internal StandInOperation(string debugName) { m_DebugName = debugName; }

        internal void Finish(object result, Exception e)
        {
            m_Done = true;
            m_Result = e == null ? result : null;
            m_Exception = e;
            m_Status = e == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            if (e != null) Debug.LogError("OperationException : " + e.GetType().Name + " : " + e.Message);
            var calls = m_Completed.ToArray();
            m_Completed.Clear();
            foreach (var c in calls)
            {
                try { c.call(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        // Fires at once when the operation is already done.
        internal void AddCompleted(Delegate key, Action call)
        {
            if (m_Done) { try { call(); } catch (Exception ex) { Debug.LogException(ex); } }
            else m_Completed.Add((key, call));
        }

        internal void RemoveCompleted(Delegate key)
        {
            int i = m_Completed.FindIndex(c => c.key == key);
            if (i >= 0) m_Completed.RemoveAt(i);
        }

        internal void Release()
        {
            if (m_Released) { Debug.LogError("Attempting to release an operation that was already released: " + m_DebugName); return; }
            m_Released = true;
            m_Release?.Invoke();
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly StandInOperation m_Op;
        internal AsyncOperationHandle(StandInOperation op) { m_Op = op; }

        /// <summary>
        /// On a default handle, Result, Status and OperationException give default, None and null
        /// here, whereas Addressables throws when an invalid handle is used.
        /// </summary>
        public TObject Result { get { return m_Op != null && m_Op.m_Result is TObject r ? r : default; } }
        public AsyncOperationStatus Status { get { return m_Op?.m_Status ?? AsyncOperationStatus.None; } }
        public Exception OperationException { get { return m_Op?.m_Exception; } }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var h = this; var v = value; m_Op.AddCompleted(value, () => v(h)); }
            remove { m_Op.RemoveCompleted(value); }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> obj) { return new AsyncOperationHandle(obj.m_Op); }

        public override int GetHashCode() { return m_Op == null ? 0 : m_Op.GetHashCode(); }
        public override bool Equals(object obj) { return obj is AsyncOperationHandle<TObject> h && h.m_Op == m_Op; }
    }

    public struct AsyncOperationHandle
    {
        internal readonly StandInOperation m_Op;
        internal AsyncOperationHandle(StandInOperation op) { m_Op = op; }

        public object Result { get { return m_Op?.m_Result; } }
        public string DebugName { get { return m_Op?.m_DebugName; } }

        public override int GetHashCode() { return m_Op == null ? 0 : m_Op.GetHashCode(); }
        public override bool Equals(object obj) { return obj is AsyncOperationHandle h && h.m_Op == m_Op; }
    }
}
