/*
 * A singleton that owns a list of NetConnection objects and fans requests, zone changes, auth
 * results and disconnects out to them, and that broadcasts responses and errors to registered
 * INetHandler listeners. GetInstance runs Init lazily: Init creates the handler list, calls
 * DoInit, which a subclass must override to fill connections, then initializes each connection and
 * caches the Account, Front and Game ones. Send targets the Front connection, SendGame targets the
 * Game connection, and the typed Send looks up any connection by type. HandleResponse and
 * HandleNetError pass each item to every handler in registration order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace Fenleno.Network
{
    public class NetClient : Fenleno.Utils.Singleton<NetClient>
    {
        /// <summary>
        /// Null until Init runs; RemoveHandler uses ?. and so does nothing before then.
        /// </summary>
        protected List<INetHandler> handlers;
        public NetZone zone;

        /// <summary>
        /// Set only after DoInit and InitConnections both return, so if either throws, the next
        /// GetInstance runs Init again.
        /// </summary>
        protected bool isInit;

        protected List<NetConnection> connections;
        protected NetConnection accountConnection;
        protected NetConnection onlineConnection;
        protected NetConnection gameConnection;

        /// <summary>
        /// Calling Init here on every access makes the first access trigger setup; later calls
        /// return at once because isInit is set.
        /// </summary>
        public static NetClient GetInstance()
        {
            NetClient.Instance.Init();
            return NetClient.Instance;
        }

        public void Init()
        {
            if (!isInit)
            {
                this.handlers = new List<INetHandler>();
                DoInit();
                InitConnections();
                isInit = true;
            }
        }

        /// <summary>
        /// The base version always throws, so a subclass must override it without calling base and
        /// must fill connections before InitConnections iterates over them.
        /// </summary>
        protected virtual void DoInit()
        {
            throw new NotImplementedException("You should override DoInit function and create connections");
        }

        /// <summary>
        /// Each connection is initialized before the lookups; a type that is absent from the list
        /// leaves its cached field null.
        /// </summary>
        protected virtual void InitConnections()
        {
            foreach (var connection in connections)
            {
                connection.Init(this);
            }
            accountConnection = GetConnection(ConnectionType.Account);
            onlineConnection = GetConnection(ConnectionType.Front);
            gameConnection = GetConnection(ConnectionType.Game);
        }

        /// <summary>
        /// A handler added twice is kept only once, so it receives each response a single time.
        /// </summary>
        public void AddHandler(INetHandler netHandler)
        {
            if (!this.handlers.Contains(netHandler))
                this.handlers.Add(netHandler);
        }

        public void RemoveHandler(INetHandler netHandler)
        {
            // == on an interface type compares references, so only that exact handler object is
            // removed.
            this.handlers?.RemoveAll(item => item == netHandler);
        }

        public void ClearHandler()
        {
            this.handlers.Clear();
        }

        public void SetZone(NetZone zone)
        {
            this.zone = zone;
            foreach (var connection in connections)
            {
                connection.SetZone(zone);
            }
        }

        /// <summary>
        /// Connection types missing from the dictionary, or a null dictionary, disconnect with a
        /// null callback; unlike Disconnect, this does not call Clear on each connection.
        /// </summary>
        public void DisconnectWithDifferentCallback(Dictionary<ConnectionType, NetConnection.DisconnectCallback> callbackDic = null)
        {
            foreach (var connection in connections)
            {
                NetConnection.DisconnectCallback callback = null;
                if (callbackDic != null && callbackDic.ContainsKey(connection.ConnectionType))
                {
                    callback = callbackDic[connection.ConnectionType];
                }
                connection.Disconnect(callback);
            }
        }

        /// <summary>
        /// The caller's callback fires once, with null, after every connection has reported: with
        /// three connections it runs when the third report brings count to 3. With an empty list it
        /// never fires.
        /// </summary>
        public void Disconnect(NetConnection.DisconnectCallback callback = null)
        {
            int totalCount = connections.Count;
            int count = 0;
            foreach (var connection in connections)
            {
                connection.Disconnect((NetConnection disconnectedConnection) =>
                {
                    disconnectedConnection.Clear();
                    if (++count == totalCount)
                    {
                        callback?.Invoke(null);
                    }
                });
            }
        }

        /// <summary>
        /// Linear search that returns the first connection of the given type, or null when none
        /// matches.
        /// </summary>
        public NetConnection GetConnection(ConnectionType connectionType)
        {
            for (int i = 0; i < connections.Count; i++)
            {
                if (connections[i].ConnectionType == connectionType)
                {
                    return connections[i];
                }
            }

            return null;
        }

        public NetRequest Send(string protocol, JObject data = null, bool isShowConnect = true)
        {
            // Uses the cached Front connection; if no Front connection existed at Init, this field
            // is null.
            var netRequest = onlineConnection.CreateRequest(NetProtocolType.Data, protocol, data);
            netRequest.isShowConnect = isShowConnect;
            onlineConnection.Send(netRequest);
            return netRequest;
        }

        public NetRequest SendGame(string protocol, JObject data = null, bool isShowConnect = true)
        {
            var netRequest = gameConnection.CreateRequest(NetProtocolType.Data, protocol, data);
            netRequest.isShowConnect = isShowConnect;
            gameConnection.Send(netRequest);
            return netRequest;
        }

        /// <summary>
        /// Unlike Send and SendGame, this looks up the connection on each call and logs and returns
        /// null when the type is missing.
        /// </summary>
        public NetRequest Send(ConnectionType connectionType, NetProtocolType protocolType, string protocol, JObject data = null, bool isShowConnect = true)
        {
            var connection = GetConnection(connectionType);
            if (connection == null)
            {
                UnityEngine.Debug.LogError($"NetClient.Send Error! Cannot Find Connection Of Type:{connectionType}");
                return null;
            }
            
            var netRequest = connection.CreateRequest(protocolType, protocol, data);
            netRequest.isShowConnect = isShowConnect;
            connection.Send(netRequest);
            return netRequest;
        }

        public void OnAuthSuccess(JObject jObject)
        {
            foreach (var connection in connections) {
                connection.OnAuthSuccess(jObject);
            }
        }

        /// <summary>
        /// Every handler is called whatever the others do, and the result is always true.
        /// </summary>
        public bool HandleResponse(NetResponse response)
        {
            for (int i = 0; i < handlers.Count; i++)
            {
                handlers[i].HandleResponse(response);
            }
            return true;
        }

        public bool HandleNetError(NetError error)
        {
            for (int i = 0; i < handlers.Count; i++)
            {
                handlers[i].HandleNetError(error);
            }
            return true;
        }
    }
}
