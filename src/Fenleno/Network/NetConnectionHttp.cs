/*
 * Implements NetConnection over HTTP without a persistent link: connect and disconnect finish
 * immediately in the same call, and every request is synchronous. The queue therefore sends one
 * request at a time through HttpClient, whose callbacks come back to HandleResponse and
 * HandleNetError. Returning to Idle aborts the unfinished UnityWebRequest.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Fenleno.Utils;

namespace Fenleno.Network
{
    public abstract class NetConnectionHttp : NetConnection
    {
        protected UnityWebRequest curWebRequest;

        public override void Init(NetClient client)
        {
            implType = ConnectionImplType.Http;
            base.Init(client);
        }

        public override void SetZone(NetZone zone)
        {
            this.zone = zone;
        }

        public override void SetAddress(string address)
        {
            base.SetAddress(address);
            // Drops one trailing slash, because NetRequest.Create joins the address and protocol
            // directly, so "a/" becomes "a".
            if (!string.IsNullOrEmpty(this.address) && this.address.EndsWith("/"))
            {
                this.address = address.Substring(0, address.Length - 1);
            }
        }

        public override NetRequest CreateRequest(NetProtocolType protocolType, string protocol, JObject data)
        {
            return NetRequest.Create(protocolType, address, protocol, data);
        }

        protected override void ConnectInternal()
        {
            SetSendState(SendState.Idle);
            // Leads straight to Login inside the same SetConnectionState call.
            OnConnectFinish();
        }

        protected override void DisconnectInternal()
        {
            // Aborts any in-flight request; connectionSequence has already gone up, so a late
            // callback is discarded as stale.
            SetSendState(SendState.Idle);
            OnDisconnectFinish();
        }

        protected override void SendInternalImpl(NetRequest request)
        {
            // The handle is kept so SetSendState can abort it.
            curWebRequest = Singleton<HttpClient>.Instance.SendRequest(request, HandleResponse, HandleNetError);
        }

        protected override bool IsSyncRequest(NetRequest request)
        {
            // Every request is synchronous, so the queue always waits for each reply.
            return true;
        }

        protected override bool IsSyncResponse(NetResponse response)
        {
            return true;
        }

        protected override void SetSendState(SendState state)
        {
            base.SetSendState(state);
            if (sendState == SendState.Idle)
            {
                // After a normal reply the request is already done, so only the reference is
                // cleared.
                if (curWebRequest != null && !curWebRequest.isDone)
                {
                    if (NetConstant.isShowLog)
                    {
                        Debug.LogFormat("Abort UnityWebRequest, curRequest:{0}",
                            curRequest != null ? curRequest.ToString() : "null");
                    }

                    curWebRequest.Abort();
                }

                curWebRequest = null;
            }
        }
    }
}
