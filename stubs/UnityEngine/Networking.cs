// Stand-in for UnityEngine.Networking (Unity engine): UnityWebRequest and its handlers, and the old WWW.
// http(s) URLs go out through System.Net.Http, file paths and file:// URLs are read from disk. Before sending,
// any http(s) host that is not this machine is pointed at StandIn.Settings.ServerHost (the local stand-in
// servers), keeping the path and query and passing the original host in X-Forwarded-Host: no outside host is
// ever contacted. The request runs on a worker thread; its results appear on the main thread, on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET";

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        CancellationTokenSource m_Cancel;
        UnityWebRequestAsyncOperation m_Op;
        bool m_Aborted;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get; private set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public bool isNetworkError { get { return result == Result.ConnectionError || result == Result.DataProcessingError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

        /// <summary>
        /// Unity throws for a null or empty header name and for a call made after the request was
        /// sent. This stub stores any name at any time.
        /// </summary>
        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

        [Obsolete("Use SendWebRequest.")]
        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its state cannot be changed");
            m_Op = new UnityWebRequestAsyncOperation(this);
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            // Only whether redirectLimit is above zero matters here, because it picks a client
            // that does or does not follow redirects. The count itself is not enforced, unlike in
            // Unity, which stops after that many redirects.
            var task = StandIn.WebFetch.Run(url, method, uploadHandler?.data, uploadHandler?.contentType, m_Headers, redirectLimit, m_Cancel.Token);
            StandIn.Views.Schedule(() =>
            {
                if (!task.IsCompleted) return false;
                var r = task.Result;
                responseCode = r.code;
                if (m_Aborted) { result = Result.ConnectionError; error = "Request aborted"; }
                else if (r.error != null) { result = Result.ConnectionError; error = r.error; }
                else if (r.code >= 400) { result = Result.ProtocolError; error = "HTTP/1.1 " + r.code + " " + r.reason; }
                else result = Result.Success;
                if (r.body != null && !m_Aborted)
                {
                    downloadedBytes = (ulong)r.body.Length;
                    downloadHandler?.Receive(r.body);
                }
                isDone = true;
                m_Op.Finish();
                return true;
            });
            return m_Op;
        }

        public void Abort()
        {
            if (m_Op == null || isDone) return;
            m_Aborted = true;
            m_Cancel?.Cancel();
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
            m_Cancel?.Dispose();
            m_Cancel = null;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; private set; }
        internal void Finish() { Complete(); }
    }

    public abstract class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        /// <summary>
        /// Text is always decoded as UTF-8, dropping a leading byte-order mark. Unity instead picks
        /// the encoding from the charset in the response's Content-Type and falls back to UTF-8.
        /// </summary>
        public string text { get { return m_Data == null ? null : DecodeText(m_Data); } }
        internal virtual void Receive(byte[] body) { m_Data = body; }
        public virtual void Dispose() { }

        internal static string DecodeText(byte[] b)
        {
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && data != null) { m_Texture = new Texture2D(2, 2); m_Texture.LoadImage(data); }
                return m_Texture;
            }
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public AssetBundle assetBundle { get { return null; } } // no bundles in the stand-in
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        /// <summary>
        /// The content type starts as null, so no Content-Type header is sent unless one is set.
        /// Unity's UploadHandlerRaw defaults to application/octet-stream.
        /// </summary>
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<StandIn.WebFetch.Response> m_Task;
        public WWW(string url)
        {
            this.url = url;
            m_Task = StandIn.WebFetch.Run(url, "GET", null, null, null, 32, CancellationToken.None);
        }
        public string url { get; private set; }
        public bool isDone { get { return m_Task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        StandIn.WebFetch.Response R { get { return m_Task.Result; } }
        public byte[] bytes { get { return R.error == null && R.code < 400 ? R.body ?? new byte[0] : new byte[0]; } }
        public int bytesDownloaded { get { return isDone ? bytes.Length : 0; } }
        public string error { get { return R.error ?? (R.code >= 400 ? R.code + " " + R.reason : null); } }
        /// <summary>
        /// This Dispose does nothing, so a download in progress keeps running. In Unity, disposing
        /// a WWW aborts its download.
        /// </summary>
        public void Dispose() { }
    }
}

namespace StandIn
{
    internal static class WebFetch
    {
        internal struct Response { public long code; public string reason; public byte[] body; public string error; }

        static System.Net.Http.HttpClient s_Follow, s_NoFollow;

        static System.Net.Http.HttpClient Client(bool follow)
        {
            lock (typeof(WebFetch))
            {
                if (follow) return s_Follow ??= new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };
                return s_NoFollow ??= new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false }) { Timeout = Timeout.InfiniteTimeSpan };
            }
        }

        // A host that is not this machine (nor the configured server host) becomes http://<Settings.ServerHost>.
        internal static string Redirect(string url, out string originalHost)
        {
            originalHost = null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var u) || (u.Scheme != "http" && u.Scheme != "https")) return url;
            if (u.IsLoopback || string.Equals(u.Authority, Settings.ServerHost, StringComparison.OrdinalIgnoreCase)) return url;
            originalHost = u.Authority;
            return "http://" + Settings.ServerHost + u.PathAndQuery;
        }

        static string FilePath(string url)
        {
            // Android: a file inside the package, jar:file://<dataPath>!/assets/<file>, is a StreamingAssets file.
            int assets = url.IndexOf("!/assets/", StringComparison.Ordinal);
            if (url.StartsWith("jar:file://", StringComparison.OrdinalIgnoreCase) && assets > 0)
                return Path.Combine(Settings.StreamingAssetsPath, Uri.UnescapeDataString(url.Substring(assets + 9)));
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                return Uri.TryCreate(url, UriKind.Absolute, out var u) ? Uri.UnescapeDataString(u.AbsolutePath) : url.Substring(7);
            if (Uri.TryCreate(url, UriKind.Absolute, out var a) && a.Scheme.Length > 1 && !a.IsFile) return null; // another scheme
            return url;
        }

        internal static Task<Response> Run(string url, string method, byte[] body, string contentType, Dictionary<string, string> headers, int redirectLimit, CancellationToken cancel)
        {
            return Task.Run(async () =>
            {
                try
                {
                    if (string.IsNullOrEmpty(url)) return new Response { error = "Cannot resolve destination host" };
                    string target = Redirect(url, out string originalHost);
                    if (!target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        string path = FilePath(target);
                        if (path == null) return new Response { error = "Unsupported protocol" };
                        if (!File.Exists(path)) return new Response { error = "Cannot connect to destination host" };
                        return new Response { code = 200, reason = "OK", body = await File.ReadAllBytesAsync(path, cancel) };
                    }
                    using (var req = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(method ?? "GET"), target))
                    {
                        if (body != null)
                        {
                            req.Content = new System.Net.Http.ByteArrayContent(body);
                            if (contentType != null) req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                        }
                        if (originalHost != null) req.Headers.TryAddWithoutValidation("X-Forwarded-Host", originalHost);
                        if (headers != null)
                            foreach (var h in headers)
                            {
                                if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (req.Content == null) continue;
                                    req.Content.Headers.Remove(h.Key);
                                    req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                                }
                                else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        using (var resp = await Client(redirectLimit > 0).SendAsync(req, cancel))
                        {
                            var bytes = await resp.Content.ReadAsByteArrayAsync(cancel);
                            return new Response { code = (long)resp.StatusCode, reason = resp.ReasonPhrase, body = bytes };
                        }
                    }
                }
                catch (OperationCanceledException) { return new Response { error = "Request timeout" }; }
                catch (Exception e) when (e is System.Net.Http.HttpRequestException || e is IOException)
                {
                    return new Response { error = "Cannot connect to destination host" };
                }
                catch (Exception e) { return new Response { error = e.Message }; }
            });
        }
    }
}
