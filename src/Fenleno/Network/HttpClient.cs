/*
 * Sends HTTP requests through UnityWebRequest from a singleton, running each one as a coroutine
 * that builds the request from a NetRequest and HttpOptions, waits for it, sorts the outcome and
 * routes the result. Successful bodies go to NetUtils.HandleRawData, together with the per-call
 * response delegate and the shared response event. Failures become NetError objects, which are
 * offered first to the per-call error delegate and then to the shared error event. SendRequest
 * overloads start the coroutine on the singleton, while SendRequestAwait overloads return an
 * enumerator that the caller yields on. The webRequest field is shared by all calls and holds the
 * request created most recently.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;
using Fenleno.ResManagement;

namespace Fenleno.Network
{
    /// <summary>
    /// Per-call transport settings that are copied onto the UnityWebRequest; the fields are
    /// readonly, so a value cannot change after it is built.
    /// </summary>
    public struct HttpOptions
    {
        // POST or GET
        public readonly string method;

        // second
        public readonly int timeout;

        // max redirect time
        public readonly int redirectLimit;

        /// <summary>
        /// With the defaults, a request times out after 8 seconds, and a redirectLimit of 0 makes
        /// UnityWebRequest follow no redirects.
        /// </summary>
        public HttpOptions(string method, int timeout = 8, int redirectLimit = 0)
        {
            this.method = method;
            this.timeout = timeout;
            this.redirectLimit = redirectLimit;
        }

        /// <summary>
        /// POST with an 8-second timeout and no redirects; every overload that takes no explicit
        /// options uses this.
        /// </summary>
        public static HttpOptions Default()
        {
            return new HttpOptions("POST");
        }
    }

    public class HttpClient : Fenleno.Utils.Singleton<HttpClient>
    {
        /// <summary>
        /// Assigned inside HandleRequest and shared by every request in flight, so it only refers
        /// to whichever UnityWebRequest was created last.
        /// </summary>
        private UnityWebRequest webRequest;
        protected NetResponseDelegate httpResponseEvent;
        /// <summary>
        /// Fired only when the per-call error delegate is null or returns false.
        /// </summary>
        protected NetErrorDelegate httpErrorEvent;

        public static HttpClient GetInstance()
        {
            return Instance;
        }

        public void AddHttpResponseDelegate(NetResponseDelegate handler)
        {
            httpResponseEvent += handler;
        }

        public void RemoveHttpResponseDelegate(NetResponseDelegate handler)
        {
            httpResponseEvent -= handler;
        }

        public void AddHttpErrorDelegate(NetErrorDelegate handler)
        {
            httpErrorEvent += handler;
        }

        public void RemoveHttpErrorDelegate(NetErrorDelegate handler)
        {
            httpErrorEvent -= handler;
        }

        /// <summary>
        /// StartCoroutine runs HandleRequest synchronously up to its first yield, which is after
        /// the UnityWebRequest is created, stored in webRequest and sent, so the value returned
        /// here is that new request. The field is cleared first so that a stale request from an
        /// earlier call is never returned.
        /// </summary>
        public UnityWebRequest SendRequest(NetRequest request, NetResponseDelegate responseDelegate, NetErrorDelegate errorDelegate, HttpOptions options)
        {
            webRequest = null;
            StartCoroutine(HandleRequest(request, responseDelegate, errorDelegate, options));
            return webRequest;
        }

        /// <summary>
        /// URL-only overloads wrap the string with NetRequest.CreateWithUrl and pass null
        /// delegates, so results reach only the shared events.
        /// </summary>
        public UnityWebRequest SendRequest(string url)
        {
            return SendRequest(NetRequest.CreateWithUrl(url), null, null, HttpOptions.Default());
        }

        public UnityWebRequest SendRequest(NetRequest request)
        {
            return SendRequest(request, null, null, HttpOptions.Default());
        }

        public UnityWebRequest SendRequest(NetRequest request, NetResponseDelegate responseDelegate)
        {
            return SendRequest(request, responseDelegate, null, HttpOptions.Default());
        }

        public UnityWebRequest SendRequest(NetRequest request, NetResponseDelegate responseDelegate, NetErrorDelegate errorDelegate)
        {
            return SendRequest(request, responseDelegate, errorDelegate, HttpOptions.Default());
        }

        public UnityWebRequest SendRequest(string url, HttpOptions options)
        {
            return SendRequest(NetRequest.CreateWithUrl(url), null, null, options);
        }

        public UnityWebRequest SendRequest(string url, string method)
        {
            return SendRequest(NetRequest.CreateWithUrl(url), null, null, new HttpOptions(method));
        }

        /// <summary>
        /// Yielding the nested enumerator makes a Unity coroutine wait until HandleRequest
        /// finishes; results still arrive only through delegates, not through a return value.
        /// </summary>
        public IEnumerator SendRequestAwait(NetRequest request, NetResponseDelegate responseDelegate, NetErrorDelegate errorDelegate, HttpOptions options)
        {
            yield return HandleRequest(request, responseDelegate, errorDelegate, options);
        }

        public IEnumerator SendRequestAwait(string url)
        {
            yield return HandleRequest(NetRequest.CreateWithUrl(url), null, null, HttpOptions.Default());
        }

        public IEnumerator SendRequestAwait(NetRequest request)
        {
            yield return HandleRequest(request, null, null, HttpOptions.Default());
        }

        public IEnumerator SendRequestAwait(NetRequest request, NetResponseDelegate responseDelegate)
        {
            yield return HandleRequest(request, responseDelegate, null, HttpOptions.Default());
        }

        public IEnumerator SendRequestAwait(NetRequest request, NetResponseDelegate responseDelegate, NetErrorDelegate errorDelegate)
        {
            yield return HandleRequest(request, responseDelegate, errorDelegate, HttpOptions.Default());
        }

        public IEnumerator SendRequestAwait(string url, HttpOptions options)
        {
            yield return HandleRequest(NetRequest.CreateWithUrl(url), null, null, options);
        }

        public IEnumerator SendRequestAwait(string url, string method)
        {
            yield return HandleRequest(NetRequest.CreateWithUrl(url), null, null, new HttpOptions(method));
        }

        private IEnumerator HandleRequest(NetRequest request, NetResponseDelegate responseDelegate, NetErrorDelegate errorDelegate, HttpOptions options)
        {
            // The URL comes from request.fullUrl, and all three options are applied before any
            // header or handler is set.
            UnityWebRequest req = new UnityWebRequest(request.fullUrl)
            {
                timeout = options.timeout,
                method = options.method,
                redirectLimit = options.redirectLimit
            };

            webRequest = req;

            // isEncrypt picks the Content-Type here and, after the response arrives, also picks
            // raw bytes or decoded text from the download handler.
            if (request.isEncrypt)
            {
                req.SetRequestHeader("Content-Type", "application/octet-stream");
            }
            else
            {
                req.SetRequestHeader("Content-Type", "application/json");
            }

            // With no data there is no upload handler, so the request goes out with an empty body.
            if (request.data != null)
            {
                req.uploadHandler = new UploadHandlerRaw(request.GetSendBytes());
            }
            // DownloadHandlerBuffer keeps the whole response in memory, which makes both .data and
            // .text available below.
            req.downloadHandler = new DownloadHandlerBuffer();
            yield return req.SendWebRequest();
            NetError errorData = null;
            NetResponse netResponse = null;

            // A transport failure is split by device reachability into a local-network error or a
            // server-unreachable error; both carry user-facing messages and ask for a Reconnect.
            if (req.isNetworkError)
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    errorData = NetError.Create(request, "嗷嗷嗷断网了，请检查本地网络~", NetErrorType.ClientNetworkError);
                    errorData.SetHandleType(NetErrorHandleType.Reconnect);
                }
                else
                {
                    errorData = NetError.Create(request, "无法连接到服务器，请稍后再试~", NetErrorType.ServerNetworkError);
                    errorData.SetHandleType(NetErrorHandleType.Reconnect);
                }
            }
            else if (req.isHttpError)
            {
                // An HTTP status error puts the response code into the message (for example 500)
                // and asks for KickToLogin handling.
                errorData = NetError.Create(request, "服务器出问题啦，错误编码：" + req.responseCode, NetErrorType.HttpError);
                errorData.SetHandleType(NetErrorHandleType.KickToLogin);
            }
            else
            {
                // Exactly one of response and encryptData is non-null, depending on isEncrypt.
                string response = null;
                byte[] encryptData = null;
                if (request.isEncrypt)
                {
                    encryptData = req.downloadHandler.data;
                }
                else
                {
                    response = req.downloadHandler.text;
                }
                // HandleRawData fills netResponse and errorData through out parameters and
                // receives both response delegates, so an application-level error it reports is
                // routed by the block below like a transport error.
                NetUtils.HandleRawData(response, encryptData, request, out netResponse, out errorData, responseDelegate, httpResponseEvent, null);
            }

            // errorData stays null only when HandleRawData reports no error; in that case nothing
            // more happens here.
            if (errorData != null)
            {
                // if user not set error handle type, use httpErrorEvent to handle this response
                if (!(errorDelegate?.Invoke(errorData) ?? false))
                {
                    httpErrorEvent?.Invoke(errorData);
                }
            }
        }
    }
}
