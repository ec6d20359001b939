/*
 * Builds outgoing requests. Create makes the URL by joining the zone address and protocol.
 * GetSendBytes turns the JSON data into UTF-8, and when isEncrypt is set it adds a header with the
 * sequence, a checksum and a count, then passes the body to DataTool.EncryptData. The SetValue
 * helpers create the data object on first use.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Fenleno.IO;
using Fenleno.Utils;

namespace Fenleno.Network
{
    public class NetRequest : NetPackage
    {
        /// <summary>
        /// Set by GetNetError when a failed request is put back to wait for a reconnect.
        /// </summary>
        public bool isReconnect;
        public bool isEncrypt;

        public override string ToString()
        {
            return string.Format("[上行] {0}", base.ToString());
        }

        public static NetRequest Create(NetProtocolType protocolType, string zoneUrl, string protocol, JObject data)
        {
            NetRequest req = new NetRequest()
            {
                protocolType = protocolType,
                zoneUrl = zoneUrl,
                protocol = protocol,
                data = data,
                fullUrl = zoneUrl != null ? zoneUrl + protocol : null,
            };

            return req;
        }

        public static NetRequest CreateWithUrl(string fullUrl, JObject data = null)
        {
            // Leaves zoneUrl and protocol null and protocolType at Data.
            NetRequest req = new NetRequest()
            {
                fullUrl = fullUrl,
                data = data
            };
            return req;
        }

        public byte[] GetSendBytes()
        {
            // data must not be null here.
            byte[] dataBytes = Encoding.UTF8.GetBytes(data.ToString());
            if (isEncrypt)
            {
                // 写入包头信息
                StreamWriter sw = StreamWriter.CreateSegmentStreamWriter(NetPackageSegment.HEADER_LENGTH);
                byte[] bytesMagic = {0x46, 0x76, 0x73, 0x42};
                sw.WriteBytes(bytesMagic);
                sw.WriteInt(sequence);
                // Offset of the checksum slot; the count slot sits at crcIndex + 8, just past what
                // WriteLong reserves.
                int crcIndex = sw.Length;
                sw.WriteLong(0);
                sw.WriteShort(0);
                int bodyLength = dataBytes.Length;
                sw.WriteInt(bodyLength);

                byte[] packageBytes = sw.GetData();

                int bytesLength = packageBytes.Length + dataBytes.Length;
                byte[] bytes = new byte[bytesLength];
                int offset = 0;

                //包头
                packageBytes.CopyTo(bytes, offset);
                offset += packageBytes.Length;

                //包体
                dataBytes.CopyTo(bytes, offset);

                // 计算checksum
                byte[] bytesCrc = System.BitConverter.GetBytes(DataTool.GetCrc32(bytes, packageBytes.Length,
                    bytes.Length - packageBytes.Length));
                DataTool.Reverse(ref bytesCrc, -1);
                bytesCrc.CopyTo(bytes, crcIndex);

                // 计算包数据中checksum使用的字节数
                int count;
                // Random.value × 100 cast to int is 0–100, and % 5 + 3 gives a divisor from 3 to
                // 7. A 40-byte package with divisor 4 gives count 10, and 2000 bytes with divisor
                // 3 gives 666, capped at 100.
                int divisor = (int) (Random.value * 100) % 5 + 3;
                count = bytesLength / divisor;
                if (count > 100)
                {
                    count = 100;
                }
                else if (count < 1)
                {
                    count = 1;
                }

                bytesCrc = System.BitConverter.GetBytes((short) count);
                DataTool.Reverse(ref bytesCrc, -1);
                bytesCrc.CopyTo(bytes, crcIndex + 8);

                // 加密
                DataTool.EncryptData(ref bytes, count, packageBytes.Length, bytes.Length - packageBytes.Length);

                return bytes;
            }

            // Without encryption, the result is the plain UTF-8 JSON with no header.
            return dataBytes;
        }

        public void SetValue(string key, string value)
        {
            // A null payload is replaced by a new object holding only this key.
            if (data == null)
            {
                data = new JObject()
                {
                    {key, value}
                };
            }
            else
            {
                data.SetValue(key, value);
            }
        }

        public void SetValue(string key, int value)
        {
            if (data == null)
            {
                data = new JObject()
                {
                    {key, value}
                };
            }
            else
            {
                data.SetValue(key, value);
            }
        }
    }
}
