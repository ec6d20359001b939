/*
 * Loads config tables asynchronously, with a cap on concurrent loads and merging of requests for
 * the same table. LoadConfigAsync queues a LoadingItem keyed by the table path, or adds its
 * callback to the item already pending for that path. Update starts queued items in order.
 * LoadItem reads the .bytes file from the download folder or from StreamingAssets, HandleData
 * parses it with the shared serializer, and every callback of the item is invoked. Afterwards the
 * item leaves loadingItems and allItems, so a later request for the same path reads the file
 * again. ToJson, FromJson and CreateFile handle JSON text, and the Obsolete methods load through
 * Resources.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Fenleno.ResManagement;
using Fenleno.Utils;

namespace Fenleno.Data
{
    public class ConfigTool : Singleton<ConfigTool>
    {
        public static readonly string CONFIG_PATH = "/StreamingAssets/Config/";
        /// <summary>
        /// Also caps how many items may sit in loadingItems at once. Update starts new items only
        /// while fewer than this many are unfinished.
        /// </summary>
        public int maxAsyncLoadCountPerFrame = 20; //每帧最大异步加载数量

        /// <summary>
        /// Holds every path that is queued or loading, so duplicate requests merge into one item.
        /// waitItems keeps the start order and loadingItems holds the items already started.
        /// </summary>
        public Dictionary<string, ILoadingItem> allItems = new Dictionary<string, ILoadingItem>();
        public List<ILoadingItem> waitItems = new List<ILoadingItem>();
        public Dictionary<string, ILoadingItem> loadingItems = new Dictionary<string, ILoadingItem>();

        protected int gcElapsed;
        /// <summary>
        /// GC.Collect runs once per gcTriggerCount items started, counted across calls of Update.
        /// </summary>
        public int gcTriggerCount = 100;
        /// <summary>
        /// While this is true, LoadItem ignores the download folder and reads only from
        /// StreamingAssets.
        /// </summary>
        public bool isUpdateClosed = true; //更新是否被关闭

        /// <summary>
        /// Used by HandleData, and by ToJson while playing. Converters added to it apply to every
        /// table parsed afterwards.
        /// </summary>
        public JsonSerializer serializer = new JsonSerializer();
        private void Update()
        {
            if (waitItems.Count > 0)
            {
                if (loadingItems.Count < maxAsyncLoadCountPerFrame)
                {
                    // Example: with a limit of 20, 15 items loading and 8 waiting, this starts 5
                    // items, which are the first 5 in waitItems.
                    var itemCnt = Math.Min(waitItems.Count, maxAsyncLoadCountPerFrame - loadingItems.Count);
                    for (int i = 0; i < itemCnt; i++)
                    {
                        ILoadingItem item = waitItems[i];
                        LoadItem(item);
                    }
                    // Items are removed by count after the loop, so any item appended to the end
                    // of waitItems while the loop runs stays queued.
                    waitItems.RemoveRange(0, itemCnt);
                    gcElapsed += itemCnt;
                    if (gcElapsed >= gcTriggerCount)
                    {
                        gcElapsed = 0;
                        GC.Collect();
                    }
                }
            }
        }

        /// <summary>
        /// Represents one pending table. In list mode it parses into list and calls the
        /// List&lt;T&gt; callbacks; otherwise it parses into asset and calls the single-asset
        /// callbacks.
        /// </summary>
        public class LoadingItem<T> : ILoadingItem
        {
            public bool isList = true;
            public string path;
            public List<T> list;
            public T asset;

            public ResMgr.LoadAssetDelegate<T> singleAssetCallback;
            public List<ResMgr.LoadAssetDelegate<T>> singleAssetCallbacks;
            public ResMgr.LoadAssetDelegate<List<T>> callback;
            public List<ResMgr.LoadAssetDelegate<List<T>>> callbacks;
            public string GetKey()
            {
                return path;
            }
            public void AddCallback(Delegate callback)
            {
                // The first extra callback moves the original one into a list ahead of it, which
                // keeps the call order. The cast fails when the delegate does not match this
                // item's callback type, for example when the same path is requested with another
                // element type.
                if (isList)
                {
                    callbacks ??= new List<ResMgr.LoadAssetDelegate<List<T>>>() { this.callback };
                    callbacks.Add((ResMgr.LoadAssetDelegate<List<T>>)callback);
                }
                else
                {
                    singleAssetCallbacks ??= new List<ResMgr.LoadAssetDelegate<T>>() { singleAssetCallback };
                    singleAssetCallbacks.Add((ResMgr.LoadAssetDelegate<T>)callback);
                }
            }

            public void InvokeCallbacks(string errorMsg)
            {
                // Null entries are skipped. Every request for this path gets the same list or
                // asset. When errorMsg is set, that list may be empty and that asset may be
                // default.
                if (isList)
                {
                    if (callbacks != null)
                    {
                        foreach (var item in callbacks)
                        {
                            item?.Invoke(list, errorMsg, null);
                        }
                    }
                    else
                    {
                        callback?.Invoke(list, errorMsg, null);
                    }
                }
                else
                {
                    if (singleAssetCallbacks != null)
                    {
                        foreach (var item in singleAssetCallbacks)
                        {
                            item?.Invoke(asset, errorMsg, null);
                        }
                    }
                    else
                    {
                        singleAssetCallback?.Invoke(asset, errorMsg, null);
                    }
                }
            }

            public void HandleData(byte[] bytes)
            {
                // DataTool turns the file bytes into the JSON string that is parsed below.
                var str = DataTool.DecodeAndDecompressBytesIntoString(bytes);
                if (isList)
                {
                    JsonTextReader reader = new JsonTextReader(new StringReader(str));
                    var lst = Singleton<ConfigTool>.Instance.serializer.Deserialize<List<T>>(reader);
                    // Appends rather than replaces. LoadConfigAsync clears the caller's list
                    // before queuing, and a merged request receives this first list.
                    list.AddRange(lst);
                }
                else
                {
                    JsonTextReader reader = new JsonTextReader(new StringReader(str));
                    asset = Singleton<ConfigTool>.Instance.serializer.Deserialize<T>(reader);
                }
            }
        }

        public interface ILoadingItem
        {
            string GetKey();
            void AddCallback(Delegate callback);
            void InvokeCallbacks(string errorMsg);
            void HandleData(byte[] bytes);
        }

        public void AddItem<T>(string path, List<T> list, ResMgr.LoadAssetDelegate<List<T>> callback)
        {
            // If an item for this path is already pending or loading, it takes the new callback,
            // and the list argument is not used.
            if (allItems.TryGetValue(path, out ILoadingItem info))
            {
                info.AddCallback(callback);
            }
            else
            {
                var item = new LoadingItem<T>()
                {
                    isList = true,
                    path = path,
                    list = list,
                    callback = callback,
                };
                waitItems.Add(item);
                allItems.Add(item.GetKey(), item);
            }
        }
        public void AddItem<T>(string path, ResMgr.LoadAssetDelegate<T> callback)
        {
            if (allItems.TryGetValue(path, out ILoadingItem info))
            {
                info.AddCallback(callback);
            }
            else
            {
                var item = new LoadingItem<T>()
                {
                    isList = false,
                    path = path,
                    list = null,
                    singleAssetCallback = callback,
                };
                waitItems.Add(item);
                allItems.Add(item.GetKey(), item);
            }
        }

        public void LoadItem(ILoadingItem item)
        {
            // Add throws on a duplicate key. The merging through allItems keeps one item per path
            // until that item completes.
            loadingItems.Add(item.GetKey(), item);
            string filePath = null;
            var path = $"/Config/{item.GetKey()}.bytes";
            // A downloaded copy replaces the StreamingAssets copy only when updates are on and the
            // file exists in the download folder.
            if (!isUpdateClosed)
            {
                filePath = UpdateMgr.Instance.DownloadResPath + path;
                if (!File.Exists(filePath))
                {
                    filePath = null;
                }
            }
            if (filePath == null)
            {
                filePath = Application.streamingAssetsPath + path;
            }
            // Parse errors replace errorMsg. The callbacks run in their own try, so an exception
            // from them still lets the item be removed below.
            ReadFileAsync(filePath, null, (byte[] bytes, string errorMsg, object param) =>
            {
                try
                {
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        item.HandleData(bytes);
                    }
                }
                catch (Exception e)
                {
                    errorMsg = "配置表异常：" + item.GetKey() + "\n" + e.Message + "\n" + e.StackTrace;
                }
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    Debug.LogError(errorMsg + ":" + filePath);
                }
                try
                {
                    item.InvokeCallbacks(errorMsg);
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception:" + e.Message + "\nFile:" + filePath + "\nStackTrace:" + e.StackTrace);
                }

                if (loadingItems.ContainsKey(item.GetKey()))
                {
                    loadingItems.Remove(item.GetKey());
                }
                if (allItems.ContainsKey(item.GetKey()))
                {
                    allItems.Remove(item.GetKey());
                }
            });
        }

        [Obsolete]
        public static T LoadConfig<T>(string path)
        {
            try
            {
                // Resources.Load returns null for a missing asset, so .text throws and the error
                // is rethrown with the path.
                T t = FromJson<T>(LoadFile(path).text);
                return t;
            }
            catch (Exception e)
            {
                var msg = "配置表异常：" + path + "\n" + e.Message;
                Debug.LogError(msg);
                throw new Exception(msg);
            }
        }
        public static void LoadConfigAsync<T>(string path, ref List<T> list, ResMgr.LoadAssetDelegate<List<T>> callback)
        {
            // The ref lets the caller keep the list that HandleData fills later. An existing list
            // is emptied first.
            if (list == null)
            {
                list = new List<T>();
            }
            else
            {
                list.Clear();
            }
            Singleton<ConfigTool>.Instance.AddItem<T>(path, list, callback);
        }
        public static void LoadConfigAsync<T>(string path, ResMgr.LoadAssetDelegate<T> callback)
        {
            Singleton<ConfigTool>.Instance.AddItem<T>(path, callback);
        }
        private static async void ReadFileAsync(string filePath, object param, CallBack<byte[], string, object> callback)
        {
            byte[] result = null;
            string errorMsg = null;
            try
            {
                // Files on disk are read whole. Any other path goes to UnityWebRequest, which also
                // accepts URLs.
                if (File.Exists(filePath))
                {
                    using (var sourceStream = File.OpenRead(filePath))
                    {
                        result = new byte[sourceStream.Length];
                        _ = await sourceStream.ReadAsync(result, 0, (int)sourceStream.Length);
                    }
                    callback(result, errorMsg, param);
                    return;
                }
                UnityWebRequest request = UnityWebRequest.Get(filePath);
                request.SendWebRequest().completed += delegate (AsyncOperation completedOp)
                {
                    // Only connection and protocol errors count as failures. Any other result
                    // passes downloadHandler.data on.
                    if (request.result == UnityWebRequest.Result.ConnectionError ||
                        request.result == UnityWebRequest.Result.ProtocolError)
                    {
                        callback(result, "读取文件失败:" + filePath, param);
                    }
                    else
                    {
                        result = request.downloadHandler.data;
                        callback(result, errorMsg, param);
                    }
                    // Disposed after the callback, which has already received the data array.
                    request.Dispose();
                };
            }
            catch (Exception e)
            {
                // Exceptions from opening or reading the file reach the callback as errorMsg, with
                // a null result.
                errorMsg = e.Message;
                callback(result, errorMsg, param);
            }
        }
        public static void CreateConfig(string path, string name, object obj)
        {
            CreateFile(path, name, ToJson(obj));
        }
        public static string ToJson(object obj)
        {
            // Outside play mode JsonConvert is used instead of the shared serializer, so
            // converters added to that serializer do not apply.
            if (Application.isPlaying)
            {
                var sw = new StringWriter();
                var writer = new JsonTextWriter(sw);
                Singleton<ConfigTool>.Instance.serializer.Serialize(writer, obj);
                writer.Flush();
                var str = sw.GetStringBuilder().ToString();
                sw.Close();
                writer.Close();
                return str;
            }
            else
            {
                return JsonConvert.SerializeObject(obj);
            }
        }
        public static T FromJson<T>(string str)
        {
            // Uses JsonConvert rather than the shared serializer, so the BigNumber and bool
            // converters added there are not applied.
            return JsonConvert.DeserializeObject<T>(str);
        }
        public static void CreateFile(string path, string name, string info)
        {
            // Writes the file path//name.json, replacing any existing file with that name.
            var fileInfo = new FileInfo(path + "//" + name + ".json");
            var sr = fileInfo.CreateText();
            sr.WriteLine(info);
            sr.Close();
            sr.Dispose();
            Debug.Log("保存 " + name + ".json 成功！");
        }
        [Obsolete]
        public static TextAsset LoadFile(string path)
        {
            return Resources.Load<TextAsset>(path);
        }
        [Obsolete]
        public static List<T> LoadAllFiles<T>(string path)
        {
            List<T> arr = new List<T>();
            // Scans Assets/StreamingAssets/Config/<path> for .json files, then loads each one
            // through Resources by its relative name without the extension.
            var info = new DirectoryInfo(Application.dataPath + CONFIG_PATH + path);
            FileInfo[] fileArr = info.GetFiles("*.json");

            for (int i = 0; i < fileArr.Length; i++)
            {
                string name = path + "/" + fileArr[i].Name;
                // Example: file a.json under path x gives the name x/a.json, which loads as x/a.
                T t = LoadConfig<T>(name.Remove(name.LastIndexOf(".")));
                arr.Add(t);
            }
            return arr;
        }
    }
}
