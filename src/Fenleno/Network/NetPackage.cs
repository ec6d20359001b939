/*
 * Holds the fields requests and responses share: routing, JSON payload, sequence numbers and the
 * flags NetConnection reads.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.Network
{
    public class NetPackage
    {
        // NetConnection
        public ConnectionType connectionType;

        // Raw package
        public string zoneUrl;
        public string protocol;
        public string fullUrl;
        public JObject data;

        // Wrapped properties
        public int sequence;
        /// <summary>
        /// Stamped by SendInternal and compared with the current value when a reply or error comes
        /// back.
        /// </summary>
        public int connectionSequence;
        /// <summary>
        /// The default type, which Send queues and numbers.
        /// </summary>
        public NetProtocolType protocolType = NetProtocolType.Data;

        public bool isShowConnect = true; // 是否展示网络连接菊花
        /// <summary>
        /// ProcessRequestSyncProperty overwrites this when the request is sent.
        /// </summary>
        public bool isSync = true; // 是否是同步协议，即发出后必须等本次协议的回包到了才能继续发送下次协议
        public bool isShowLog = true;

        public override string ToString()
        {
            return string.Format("protocol:{0}({1}), seq:{2}, conSeq:{3}, showCon:{4}, data:\n{5}", protocol,
                protocolType, sequence, connectionSequence, isShowConnect, data);
        }
    }
}
