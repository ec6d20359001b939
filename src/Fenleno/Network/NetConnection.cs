/*
 * Runs one client connection as a per-frame state machine that moves from Closed through
 * Connecting and Login to Connected, and uses Disconnecting and Reconnecting for teardown and
 * retry. SetConnectionState runs each state's entry action (ConnectInternal, SendLoginRequest,
 * DisconnectInternal), and subclasses report back through OnConnectFinish, OnDisconnectFinish,
 * HandleResponse and HandleNetError. Update counts timeouts, sends heartbeats and drains the queue
 * filled by Send, and a synchronous request blocks the rest of the queue until its reply arrives.
 * connectionSequence goes up on every teardown, so late replies and errors from an older link are
 * dropped. GetNetError may put the failed request back in the queue and start a limited number of
 * automatic reconnects before it passes the error to the client. Init must run first because it
 * creates the queue.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Fenleno.Utils;

namespace Fenleno.Network
{
    public abstract class NetConnection : MonoBehaviour
    {
        /// <summary>
        /// Seconds spent in Connecting before a Reconnect-type error is raised; it is copied into
        /// connectTimeout, so instances can change it.
        /// </summary>
        public const float DEFAULT_CONNECT_TIMEOUT = 10f;
        /// <summary>
        /// Seconds spent in Login before the same error is raised; this one is read directly, so it
        /// cannot be changed per instance.
        /// </summary>
        public const float LOGIN_TIMEOUT = 5f;
        /// <summary>
        /// Seconds spent in Reconnecting before Connecting is entered again.
        /// </summary>
        public const float RECONNECT_INTERVAL = 1f;

        public delegate void ConnectCallback(NetConnection connection);

        public delegate void DisconnectCallback(NetConnection connection);

        /// <summary>
        /// Called both from Send, when a request is queued, and from SendInternal, when it is
        /// transmitted, so one request can trigger it twice.
        /// </summary>
        public delegate void SendRequestCallback(NetConnection connection, NetRequest request);

        #region 公共属性

        /// <summary>
        /// Only synchronous Data requests that go through Send are numbered, starting at 1; Clear
        /// and ResetSequence set it back to 0.
        /// </summary>
        protected int requestSequence;
        /// <summary>
        /// Goes up each time Disconnecting is entered and is stamped on every outgoing request, so
        /// HandleResponse and HandleNetError can drop anything that belongs to an earlier
        /// connection.
        /// </summary>
        protected int connectionSequence;

        protected float connectTimeout = DEFAULT_CONNECT_TIMEOUT;

        protected ConnectionImplType implType;
        protected ConnectionType connectionType = ConnectionType.Front;
        protected ConnectionTransferState transferState = ConnectionTransferState.Idle;
        protected ConnectionState connectionState;

        protected ConnectCallback connectCallback;
        /// <summary>
        /// connectCallback is cleared after it fires once, but this one stays set and fires on
        /// every successful login, including each reconnect.
        /// </summary>
        protected ConnectCallback staticConnectCallback;
        protected DisconnectCallback disconnectCallback;
        protected SendRequestCallback sendRequestCallback;

        /// <summary>
        /// Busy while a synchronous request waits for its reply; SendQueueInternal sends only while
        /// it is Idle.
        /// </summary>
        protected SendState sendState;

        /// <summary>
        /// FIFO of pending requests; GetNetError puts a failed Data request back at the head.
        /// </summary>
        protected LinkedList<NetRequest> requests;
        protected NetRequest curRequest;

        protected JObject loginUpData;

        protected NetClient client;
        protected string address;
        protected NetZone zone;
        /// <summary>
        /// Reset when Connecting, Login or Reconnecting is entered, and counted up in seconds only
        /// in those states.
        /// </summary>
        protected float timeoutElapsed; //统计超时

        //心跳相关属性    
        protected bool isDoHeartbeat;

        protected long heartbeatInterval = 5000; // 单位ms
        protected int heartbeatTimeoutThreshold = 60000; // 单位ms
        /// <summary>
        /// Zero after SetDoHeartbeat, so the first Connected frame sends a heartbeat at once.
        /// </summary>
        protected long heartbeatSendTimestamp;

        /// <summary>
        /// The gap between the send and receive counters is the number of heartbeats still
        /// unanswered.
        /// </summary>
        protected int heartbeatSendSequence;
        protected int heartbeatRecvSequence;

        //重连相关属性
        public bool isReconnecting;

        /// <summary>
        /// Set when retries run out or auto-reconnect is off; while it is set, ResetReconnect
        /// allows only one attempt. Reaching Connected clears it.
        /// </summary>
        protected bool reconnectFailFlag;
        protected int reconnectSequence;
        protected bool isAutoReconnect = true;
        protected int reconnectLeftTime = 3;
        protected int reconnectRetryTime = 3;
        /// <summary>
        /// Optional message overrides: index 0 is the first retry, index 1 is a format string
        /// taking the attempt number and the total, and index 2 is the retry after a failure. A
        /// null or empty entry falls back to the built-in text.
        /// </summary>
        protected string[] reconnectTips;

        #endregion 公共属性

        public ConnectionType ConnectionType
        {
            get { return connectionType; }
        }

        public JObject LoginUpData
        {
            get { return loginUpData; }
            set { loginUpData = value; }
        }

        public bool IsAutoReconnect
        {
            get { return isAutoReconnect; }
        }

        public bool IsReconnecting
        {
            get { return isReconnecting; }
        }

        public virtual void Init(NetClient client)
        {
            requests = new LinkedList<NetRequest>();
            this.client = client;
        }

        public virtual void SetReconnectTips(string[] tips)
        {
            this.reconnectTips = tips;
        }

        /// <summary>
        /// Empties the queue and counters but leaves connectionState and connectionSequence
        /// unchanged.
        /// </summary>
        public virtual void Clear()
        {
            requests.Clear();
            curRequest = null;
            transferState = ConnectionTransferState.Idle;
            requestSequence = 0;
            heartbeatSendSequence = 0;
            heartbeatRecvSequence = 0;
        }

        public virtual string OnAuthSuccess(JObject sessionParams)
        {
            ResetSequence();
            return "";
        }

        public virtual void ResetSequence()
        {
            requestSequence = 0;
            heartbeatSendSequence = 0;
            heartbeatRecvSequence = 0;
        }

        public abstract void SetZone(NetZone zone);

        public virtual void SetAddress(string address)
        {
            this.address = address;
            if (string.IsNullOrEmpty(address) == false)
            {
                Debug.Log(connectionType + " SetAddress:" + address);
            }
        }

        /// <summary>
        /// Does nothing if the state is unchanged, so entry actions run only on a real transition.
        /// They run inside this call and can re-enter it; for example, a transport that connects at
        /// once calls OnConnectFinish and reaches Login before this call returns.
        /// </summary>
        protected void SetConnectionState(ConnectionState newState)
        {
            if (connectionState != newState)
            {
                Debug.LogFormat("{0} SetConnectionState {1} -> {2}", connectionType, connectionState, newState);

                connectionState = newState;

                switch (connectionState)
                {
                    case ConnectionState.Closed:
                        // Any close restores the full retry allowance (or one retry after a
                        // failure).
                        ResetReconnect();
                        break;
                    case ConnectionState.Connecting:
                        timeoutElapsed = 0f;

                        ConnectInternal();
                        break;
                    case ConnectionState.Login:
                        timeoutElapsed = 0f;

                        SendLoginRequest();
                        break;
                    case ConnectionState.Connected:
                        // Counts every heartbeat sent so far as answered, so the timeout check
                        // restarts from zero on each new connection.
                        heartbeatRecvSequence = heartbeatSendSequence;
                        reconnectFailFlag = false;
                        break;
                    case ConnectionState.Reconnecting:
                        timeoutElapsed = 0f;
                        break;
                    case ConnectionState.Disconnecting:
                        // The counter goes up before DisconnectInternal, so replies to requests
                        // still in flight are already stale when they arrive.
                        connectionSequence++;
                        Debug.LogFormat("{0} connectionSequence:{1}", connectionType, connectionSequence);

                        timeoutElapsed = 0f;

                        DisconnectInternal();
                        break;
                }
            }
        }

        protected abstract void ConnectInternal();

        protected abstract void DisconnectInternal();

        public abstract NetRequest CreateRequest(NetProtocolType protocolType, string protocol, JObject data);

        protected abstract void SendInternalImpl(NetRequest request);

        protected virtual void UpdateConnectionState()
        {
            switch (connectionState)
            {
                case ConnectionState.Closed:
                    // While Closed, a queued Data request starts a connect on its own. The scan
                    // stops at the first Data request, and if that one is marked isReconnect (left
                    // over from used-up retries), nothing happens until Connect is called.
                    if (requests.Count > 0)
                    {
                        foreach (var request in requests)
                        {
                            if (request.protocolType == NetProtocolType.Data)
                            {
                                if (request.isReconnect)
                                {
                                    break;
                                }

                                if (NetConstant.isShowLog)
                                {
                                    Debug.Log(string.Format("{0} connect because of request in the queue:{1}",
                                        connectionType, requests.First.Value));
                                }

                                SetConnectionState(ConnectionState.Connecting);
                                break;
                            }
                        }
                    }

                    break;

                case ConnectionState.Connecting:
                    timeoutElapsed += Time.deltaTime;
                    if (timeoutElapsed >= connectTimeout)
                    {
                        timeoutElapsed = 0f;

                        // A connect timeout is handled like a dropped link: GetNetError tears the
                        // connection down and may schedule a retry.
                        GetNetError(new NetError()
                            { errorMsg = "无法与服务器取得联系", type = NetErrorType.ConnectionAttemptFail, handleType = (int)NetErrorHandleType.Reconnect });
                    }

                    break;

                case ConnectionState.Login:
                    timeoutElapsed += Time.deltaTime;
                    if (timeoutElapsed >= LOGIN_TIMEOUT)
                    {
                        timeoutElapsed = 0f;

                        GetNetError(new NetError()
                            { errorMsg = "无法与服务器取得联系", type = NetErrorType.ConnectionAttemptFail, handleType = (int)NetErrorHandleType.Reconnect });
                    }

                    break;

                case ConnectionState.Connected:
                    // Handle heart beat.
                    if (isDoHeartbeat)
                    {
                        long curTimestamp = TimeTool.GetTimestampMS();
                        // Also fires when the clock has moved backwards, so a clock change cannot
                        // stop heartbeats.
                        if (curTimestamp - heartbeatSendTimestamp >= heartbeatInterval ||
                            curTimestamp < heartbeatSendTimestamp)
                        {
                            heartbeatSendTimestamp = curTimestamp;

                            // The check runs before the next heartbeat is sent. With the defaults
                            // of 5000 ms and 60000 ms, 12 unanswered heartbeats (12 × 5000 =
                            // 60000) count as a timeout; with a 5 s interval and a 15 s threshold,
                            // 3 are enough.
                            if ((heartbeatSendSequence - heartbeatRecvSequence) * heartbeatInterval >=
                                heartbeatTimeoutThreshold)
                            {
                                Debug.LogFormat("{0} 因心跳超时而断开连接", connectionType);
                                NetError error = NetError.Create(curRequest, "连接超时，请稍后再试~", NetErrorType.HeartBeatTimeout);
                                error.SetHandleType(NetErrorHandleType.Reconnect);
                                GetNetError(error);
                                // This break leaves the switch, so the queue is not drained on the
                                // frame that raises the timeout.
                                break;
                            }
                            else
                            {
                                SendHeartBeatRequest();
                            }
                        }
                    }

                    // Runs every Connected frame, whether or not heartbeats are on.
                    SendQueueInternal();
                    break;

                case ConnectionState.Reconnecting:
                    timeoutElapsed += Time.deltaTime;
                    if (timeoutElapsed >= RECONNECT_INTERVAL)
                    {
                        // Entering Connecting resets the timer and calls ConnectInternal again.
                        SetConnectionState(ConnectionState.Connecting);
                    }

                    break;

                case ConnectionState.Disconnecting:
                    // Ignore
                    break;
            }
        }

        /// <summary>
        /// Unity calls this once per frame while the component is enabled.
        /// </summary>
        private void Update()
        {
            UpdateConnectionState();
        }

        public bool IsConnected()
        {
            return connectionState == ConnectionState.Connected;
        }

        public bool IsClosed()
        {
            return connectionState == ConnectionState.Closed;
        }

        public virtual void SetStaticConnectCallback(ConnectCallback callback)
        {
            staticConnectCallback = callback;
        }

        public virtual void SetSendRequestCallback(SendRequestCallback callback)
        {
            sendRequestCallback = callback;
        }

        public virtual void Connect(ConnectCallback callback)
        {
            // With no address, the error is reported but the state is left alone and the callback
            // is not stored.
            if (string.IsNullOrEmpty(address))
            {
                GetNetError(new NetError()
                    { type = NetErrorType.AddressInvalid, handleType = (int)NetErrorHandleType.ShowMsg, errorMsg = "服务器地址错误" });
                return;
            }

            // Stored before the state check, so calling this in any other state replaces the
            // pending callback without starting a connect.
            this.connectCallback = callback;
            if (connectionState == ConnectionState.Closed)
            {
                SetConnectionState(ConnectionState.Connecting);
            }
            else
            {
                Debug.LogErrorFormat("{0} call connect while connectionState is {1}", connectionType,
                    connectionState);
            }
        }

        /// <summary>
        /// Subclasses call this once the transport is up; it is ignored unless still Connecting,
        /// for example when Disconnect came first.
        /// </summary>
        protected virtual void OnConnectFinish()
        {
            if (connectionState == ConnectionState.Connecting)
            {
                SetConnectionState(ConnectionState.Login);
            }
            else
            {
                Debug.LogWarningFormat("{0} call OnConnectFinish while connectionState is {1}", connectionType,
                    connectionState);
            }
        }

        public virtual void Disconnect(DisconnectCallback callback)
        {
            this.disconnectCallback = callback;

            // Cancels any pending reconnect first, so the teardown ends in Closed rather than
            // Reconnecting.
            ResetReconnect();

            // 根据当前状态处理disconnect逻辑
            switch (connectionState)
            {
                case ConnectionState.Closed:
                    // Already closed: the callback runs at once, inside this call.
                    OnDisconnectFinish();
                    break;

                case ConnectionState.Connecting:
                case ConnectionState.Login:
                case ConnectionState.Connected:
                case ConnectionState.Reconnecting:
                    SetConnectionState(ConnectionState.Disconnecting);
                    break;

                // Reached while already Disconnecting; the new callback has already replaced the
                // old one and runs when that teardown finishes.
                default:
                    Debug.LogWarningFormat("{0} call Disconnect while connectionState is {1}", connectionType,
                        connectionState);
                    break;
            }
        }

        /// <summary>
        /// Ends a teardown. If GetNetError set isReconnecting, the state goes to Reconnecting and
        /// waits RECONNECT_INTERVAL. Otherwise it goes to Closed, and the callback runs after that,
        /// so it can call Connect again.
        /// </summary>
        protected virtual void OnDisconnectFinish()
        {
            Reset();

            if (isReconnecting)
            {
                SetConnectionState(ConnectionState.Reconnecting);
            }
            else
            {
                SetConnectionState(ConnectionState.Closed);

                if (disconnectCallback != null)
                {
                    disconnectCallback(this);
                    disconnectCallback = null;
                }
            }
        }

        protected virtual void ResetReconnect()
        {
            isReconnecting = false;
            // With reconnectRetryTime = 3, this allows 3 attempts, or just 1 if the previous round
            // failed.
            reconnectLeftTime = reconnectFailFlag ? 1 : reconnectRetryTime;
        }

        protected virtual void Reset()
        {
            // Heartbeats stay off after any teardown until SetDoHeartbeat(true) is called again.
            SetDoHeartbeat(false);
            timeoutElapsed = 0f;
        }


        protected abstract NetRequest CreateLoginRequest();

        protected abstract NetRequest CreateHeartBeatRequest();


        /// <summary>
        /// Runs on entering Login. The login request is sent directly, not through the queue. A
        /// null login request means there is no login step, and the state moves straight to
        /// Connected.
        /// </summary>
        protected virtual void SendLoginRequest()
        {
            NetRequest request = CreateLoginRequest();
            if (request != null)
            {
                ProcessRequestSyncProperty(request);
                SendInternal(request);
            }
            else
            {
                RecvLoginResponse(null);
            }
        }

        protected virtual void RecvLoginResponse(NetResponse response)
        {
            // A login reply in any other state changes nothing here, but Recv still passes it to
            // the client.
            if (connectionState == ConnectionState.Login)
            {
                SetConnectionState(ConnectionState.Connected);
                if (connectCallback != null)
                {
                    connectCallback(this);
                    connectCallback = null;
                }

                if (staticConnectCallback != null)
                {
                    staticConnectCallback(this);
                }
                // A successful login restores the full retry allowance.
                ResetReconnect();
            }
        }

        /// <summary>
        /// Heartbeats are numbered 1, 2, 3 and so on. If CreateHeartBeatRequest returns null, the
        /// counter does not advance, so a heartbeat timeout can never fire.
        /// </summary>
        protected virtual void SendHeartBeatRequest()
        {
            NetRequest request = CreateHeartBeatRequest();
            if (request != null)
            {
                request.sequence = ++heartbeatSendSequence;
                request.protocolType = NetProtocolType.Heartbeat;
                ProcessRequestSyncProperty(request);
                SendInternal(request);
            }
        }

        protected abstract int GetHeartbeatSequence(NetResponse response);

        protected virtual void RecvHeartbeatResponse(NetResponse response)
        {
            // The receive counter takes whatever number the reply carries, so a reply to heartbeat
            // n marks every earlier one as answered.
            heartbeatRecvSequence = GetHeartbeatSequence(response);
        }

        protected virtual void ProcessRequestSyncProperty(NetRequest request)
        {
            request.isSync = IsSyncRequest(request);
            // Asynchronous requests never show the connecting indicator.
            if (!request.isSync)
            {
                request.isShowConnect = false;
            }
        }

        protected abstract bool IsSyncRequest(NetRequest request);

        protected abstract bool IsSyncResponse(NetResponse response);

        public virtual void Send(NetRequest request)
        {
            request.connectionType = connectionType;
            ProcessRequestSyncProperty(request);

            // Temporary requests skip the queue and numbering and go out at once, whatever the
            // state.
            if (request.protocolType == NetProtocolType.Temporary)
            {
                SendInternal(request);
                return;
            }

            if (request.protocolType == NetProtocolType.Login || request.protocolType == NetProtocolType.Heartbeat)
            {
                throw new Exception(
                    "You should not send Login or Heartbeat request by calling 'Send' function, they would be handled by NetConnection.");
            }

            // Numbers are assigned when a request is queued, so they follow the order of Send
            // calls.
            if (request.isSync)
            {
                request.sequence = ++requestSequence;
            }

            requests.AddLast(request);
            // Calls the callback only when an indicator request is queued behind an in-flight
            // request that shows none.
            if (request.isShowConnect)
            {
                if (curRequest != null && !curRequest.isShowConnect)
                {
                    if (sendRequestCallback != null)
                    {
                        sendRequestCallback(this, request);
                    }
                }
            }
        }

        protected virtual void SetSendState(SendState state)
        {
            sendState = state;
            //如果将request状态设置的连接状态机，需要在这里将req设置为idle
            if (sendState == SendState.Idle)
            {
                curRequest = null;
            }
        }

        public virtual bool HasRequestInQueue(string protocol)
        {
            foreach (var request in requests)
            {
                if (request.protocol == protocol)
                {
                    return true;
                }
            }

            return false;
        }

        protected virtual void SendQueueInternal()
        {
            // Stops when a synchronous send sets Busy; asynchronous requests all go out in one
            // pass. Null entries are dropped.
            while (sendState == SendState.Idle && requests.Count > 0)
            {
                NetRequest request = requests.First.Value;
                requests.RemoveFirst();
                if (request != null)
                {
                    SendInternal(request);
                }
            }
        }

        protected virtual void SendInternal(NetRequest request)
        {
            // This stamp is what HandleResponse and HandleNetError compare to spot stale traffic.
            request.connectionSequence = connectionSequence;
            // Busy is set before SendInternalImpl, so a transport that calls HandleResponse
            // synchronously sets Idle afterwards instead of having it overwritten.
            if (request.isSync)
            {
                curRequest = request;
                SetSendState(SendState.Busy);
            }

            if (NetConstant.isShowLog && request.isShowLog)
            {
                Debug.LogFormat("{0} Send:{1}", Tool.LogHead(this), request);
            }

            if (sendRequestCallback != null)
            {
                sendRequestCallback(this, request);
            }

            SendInternalImpl(request);
        }

        protected virtual bool HandleRawResponse(NetResponse response)
        {
            return false;
        }

        protected virtual bool HandleResponse(NetResponse response)
        {
            // Returns true when a stale reply is dropped; sendState is left alone so the current
            // request stays pending.
            if (response.connectionSequence != connectionSequence)
            {
                if (NetConstant.isShowLog)
                {
                    Debug.LogFormat(
                        "{0}.HandleResponse with diff connectionSequence, responseConSeq:{1}, conSeq:{2}, response:\n{3}",
                        Tool.LogHead(this), response.connectionSequence, connectionSequence, response);
                }

                return true;
            }

            if (IsSyncResponse(response))
            {
                SetSendState(SendState.Idle);
            }

            Recv(response);
            return false;
        }

        protected virtual bool HandleNetError(NetError error)
        {
            if (error.request != null && error.request.connectionSequence != connectionSequence)
            {
                if (NetConstant.isShowLog)
                {
                    Debug.LogFormat(
                        "{0}.HandleNetError with diff connectionSequence, requestConSeq:{1}, conSeq:{2}, error:\n{3}\nrequest:{4}",
                        Tool.LogHead(this), error.request.connectionSequence, connectionSequence, error, error.request);
                }

                return true;
            }

            // Unblocks the queue before error handling, which may requeue or tear down.
            SetSendState(SendState.Idle);

            GetNetError(error);

            return false;
        }

        public virtual bool Recv(NetResponse response)
        {
            response.connectionType = connectionType;
            if (NetConstant.isShowLog && response.isShowLog)
            {
                // 不要UploadCsharpLog 网络消息 回包里可能会暴露个人隐私信息，比如手机号
                Debug.LogFormat("{0} Recv:{1}", Tool.LogHead(this), response);
            }

            // Internal login and heartbeat handling runs before the client sees the reply; the
            // return value is the client's.
            if (response.protocolType == NetProtocolType.Login)
            {
                RecvLoginResponse(response);
            }
            else if (response.protocolType == NetProtocolType.Heartbeat)
            {
                RecvHeartbeatResponse(response);
            }

            return client.HandleResponse(response);
        }

        /// <param name="isDoHeartbeat">连接建立成功之后是否做心跳</param>
        /// <param name="heartbeatInterval">heartbeatInterval>0时，会更新心跳参数 单位：秒</param>
        /// <param name="heartbeatTimeoutThreshold">heartbeatTimeoutThreshold>0时，会更新心跳参数 单位：秒</param>
        public virtual void SetDoHeartbeat(bool isDoHeartbeat, float heartbeatInterval = -1f,
            float heartbeatTimeoutThreshold = -1f)
        {
            this.isDoHeartbeat = isDoHeartbeat;
            SetHeartbeatParam(heartbeatInterval, heartbeatTimeoutThreshold);
            // Zero makes the next Connected frame send a heartbeat immediately.
            heartbeatSendTimestamp = 0;
        }

        public virtual void SetHeartbeatParam(float heartbeatInterval, float heartbeatTimeoutThreshold)
        {
            // Non-positive values keep the current setting; 0.25 s becomes 250 ms.
            if (heartbeatInterval > 0)
            {
                this.heartbeatInterval = Mathf.RoundToInt(heartbeatInterval * 1000);
            }

            if (heartbeatTimeoutThreshold > 0)
            {
                this.heartbeatTimeoutThreshold = Mathf.RoundToInt(heartbeatTimeoutThreshold * 1000);
            }
        }


        public void SetIsAutoReconnect(bool isAutoReconnect)
        {
            this.isAutoReconnect = isAutoReconnect;
        }

        /// <summary>
        /// False only right after the first retry's decrement. With 3 retries the count goes 3→2
        /// (generic text), 2→1 (attempt 2/3), 1→0 (attempt 3/3).
        /// </summary>
        public bool IsShowReconnectDetailTip()
        {
            return reconnectLeftTime != reconnectRetryTime - 1;
        }

        public virtual void GetNetError(NetError error)
        {
            error.connectionType = connectionType;
            if (error.IsMatchHandleType(NetErrorHandleType.Reconnect))
            {
                // A failed Temporary request never causes a reconnect: the allowance is restored
                // and the error becomes ShowMsg, but the connection is still torn down below.
                if (error.request != null && error.request.protocolType == NetProtocolType.Temporary)
                {
                    reconnectFailFlag = false;
                    ResetReconnect();
                    error.SetHandleType(NetErrorHandleType.ShowMsg); // 修改error处理类型
                }
                else
                {
                    //重连时上一次请求放到队列头部吧
                    if (error.request != null && error.request.protocolType == NetProtocolType.Heartbeat)
                    {
                        if (NetConstant.isShowLog)
                        {
                            Debug.Log("NetConnection.GetNetError HeartBeat:" + error);
                        }

                        // Heartbeat errors return here, with no state change and no call to the
                        // client.
                        return; // 如果是心跳，就不抛服务了
                    }
                    else if (error.request != null && error.request.protocolType == NetProtocolType.Data)
                    {
                        // The failed Data request goes back to the head of the queue, so it is
                        // sent first after reconnecting.
                        NetRequest request = error.request;
                        request.isReconnect = true;
                        requests.AddFirst(request);
                    }
                    else if (requests.Count > 0)
                    {
                        // With no failed request to hand, the first queued Data request is marked
                        // instead, so the Closed state will not auto-connect for it.
                        foreach (var request in requests)
                        {
                            if (request.protocolType == NetProtocolType.Data)
                            {
                                request.isReconnect = true;
                                break;
                            }
                        }
                    }

                    //客户端处理,重连机制
                    if (reconnectLeftTime <= 0 || !isAutoReconnect)
                    {
                        reconnectFailFlag = true;
                        ResetReconnect();
                    }
                    else
                    {
                        isReconnecting = true;
                        reconnectLeftTime--;
                        // Replacing the mask keeps the client from starting its own reconnect
                        // while this one runs.
                        error.SetHandleType(NetErrorHandleType.ShowUncloseableMsg |
                                            NetErrorHandleType.AutoReconnect);
                        // 处理error,防止上层处理了RECONNECT
                        int tipsIndex;
                        if (reconnectFailFlag)
                        {
                            tipsIndex = 2;
                            error.errorMsg = reconnectTips != null && reconnectTips.Length > tipsIndex && !string.IsNullOrEmpty(reconnectTips[tipsIndex])
                                ? reconnectTips[tipsIndex]
                                : "手动重连中...";
                        }
                        else if (!IsShowReconnectDetailTip())
                        {
                            tipsIndex = 0;
                            error.errorMsg = reconnectTips != null && reconnectTips.Length > tipsIndex && !string.IsNullOrEmpty(reconnectTips[tipsIndex])
                                ? reconnectTips[tipsIndex]
                                : "连接断开，重连中...";
                        }
                        else
                        {
                            tipsIndex = 1;
                            error.errorMsg =
                                reconnectTips != null && reconnectTips.Length > tipsIndex && !string.IsNullOrEmpty(reconnectTips[tipsIndex])
                                    ? string.Format(reconnectTips[tipsIndex], reconnectRetryTime - reconnectLeftTime, reconnectRetryTime)
                                    : $"重连中，第[{reconnectRetryTime - reconnectLeftTime}/{reconnectRetryTime}]次尝试...";
                        }
                    }
                }

                // Every Reconnect error that reaches this line tears the connection down;
                // OnDisconnectFinish then chooses Reconnecting or Closed.
                SetConnectionState(ConnectionState.Disconnecting);
            }
            else if (error.IsMatchHandleType(NetErrorHandleType.Disconnect))
            {
                ResetReconnect();
                SetConnectionState(ConnectionState.Disconnecting);
            }

            // Checked on its own, so it combines with the Disconnect flag that NetError.Create
            // adds alongside it.
            if (error.IsMatchHandleType(NetErrorHandleType.KickToLogin))
            {
                requests.Clear();
            }

            if (NetConstant.isShowLog)
            {
                Debug.Log("NetConnection.GetNetError:" + error);
            }

            // Every path reaches the client except the heartbeat early return.
            client.HandleNetError(error);
        }


        /// <summary>
        /// 获取服务器时间与本地时间的差值
        /// </summary>
        /// <returns>差值，单位：毫秒</returns>
        public virtual long GetTimestampOffset()
        {
            // The base has no server time to compare with and returns Int64.MaxValue instead of a
            // measured difference.
            return Int64.MaxValue;
        }
    }
}
