// Stand-in for the game server that NetRequest packages go to: decodes a request as the client's package reader does
// (header, XOR body cipher, CRC-32 of the body) or takes plain JSON, and answers in the same form with a reply built
// from the request: {"errcode": 0, "protocol": <path>, "seq": <sequence>, "echo": <request data>}.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIn.Servers
{
    public sealed class GameServer
    {
        // Package header, big-endian: 4 magic bytes, int sequence, long CRC-32 of the body, short cipher count,
        // int body length (request) or protocol (reply). The first `count` body bytes are XORed with (count + i).
        public const int HeaderLength = 4 + 4 + 8 + 2 + 4;
        static readonly byte[] Magic = { 0x46, 0x76, 0x73, 0x42 };
        static uint[] s_Crc;

        readonly List<JObject> m_Requests = new List<JObject>();

        /// <summary>The data of every request decoded, in order.</summary>
        public List<JObject> Requests { get { lock (m_Requests) return new List<JObject>(m_Requests); } }

        /// <summary>For tests: changes each encoded reply on its way out, as a damaged transfer would; null leaves it.</summary>
        public Func<byte[], byte[]> Wire { get; set; }

        internal HttpReply Handle(HttpExchange x)
        {
            bool encrypted = x.ContentType != null && x.ContentType.StartsWith("application/octet-stream", StringComparison.OrdinalIgnoreCase);
            JObject data;
            int sequence = 0;
            short count = 0;
            if (encrypted)
            {
                if (!TryDecode(x.Body, out data, out sequence, out count, out string why)) return HttpReply.Error(400, why);
            }
            else
            {
                try { data = x.Body.Length == 0 ? new JObject() : JObject.Parse(x.Text); }
                catch (Exception) { return HttpReply.Error(400, "body is not a JSON object"); }
            }
            lock (m_Requests) m_Requests.Add(data);
            string protocol = x.Path.TrimStart('/');
            UnityEngine.Debug.Log("[GameServer] " + (encrypted ? "package" : "json") + " " + protocol + " seq:" + sequence);

            var reply = new JObject { { "errcode", 0 }, { "protocol", protocol }, { "seq", sequence }, { "echo", data } };
            if (!encrypted) return HttpReply.Json(reply);
            byte[] bytes = Encode(reply, sequence, count);
            if (Wire != null) bytes = Wire(bytes);
            return new HttpReply { ContentType = "application/octet-stream", Body = bytes };
        }

        public static bool TryDecode(byte[] package, out JObject data, out int sequence, out short count, out string error)
        {
            data = null; sequence = 0; count = 0; error = null;
            if (package.Length < HeaderLength) { error = "package shorter than its header"; return false; }
            for (int i = 0; i < 4; i++) if (package[i] != Magic[i]) { error = "bad magic"; return false; }
            sequence = (int)ReadBig(package, 4, 4);
            long crc = ReadBig(package, 8, 8);
            count = (short)ReadBig(package, 16, 2);
            int length = (int)ReadBig(package, 18, 4);
            if (length != package.Length - HeaderLength) { error = "body length " + length + " != " + (package.Length - HeaderLength); return false; }
            var body = new byte[length];
            Array.Copy(package, HeaderLength, body, 0, length);
            Cipher(body, count);
            if (crc != 0 && crc != Crc32(body)) { error = "CRC mismatch"; return false; }
            try { data = JObject.Parse(Encoding.UTF8.GetString(body)); }
            catch (Exception) { error = "body is not a JSON object"; return false; }
            return true;
        }

        public static byte[] Encode(JObject data, int sequence, short count, int protocol = 0)
        {
            byte[] body = Encoding.UTF8.GetBytes(data.ToString(Newtonsoft.Json.Formatting.None));
            var p = new byte[HeaderLength + body.Length];
            Magic.CopyTo(p, 0);
            WriteBig(p, 4, 4, sequence);
            WriteBig(p, 8, 8, Crc32(body));
            WriteBig(p, 16, 2, count);
            WriteBig(p, 18, 4, protocol);
            Cipher(body, count);
            body.CopyTo(p, HeaderLength);
            return p;
        }

        // XOR of the first count bytes with (count + i): its own inverse.
        static void Cipher(byte[] body, int count)
        {
            for (int i = 0; i < Math.Min(count, body.Length); i++) body[i] ^= (byte)(count + i);
        }

        static long ReadBig(byte[] b, int at, int size)
        {
            long v = 0;
            for (int i = 0; i < size; i++) v = (v << 8) | b[at + i];
            return v;
        }

        static void WriteBig(byte[] b, int at, int size, long v)
        {
            for (int i = size - 1; i >= 0; i--, v >>= 8) b[at + i] = (byte)v;
        }

        // CRC-32 (polynomial 0xEDB88320, as zip/gzip).
        static long Crc32(byte[] b)
        {
            if (s_Crc == null)
            {
                var t = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    t[i] = c;
                }
                s_Crc = t;
            }
            uint crc = 0xFFFFFFFF;
            foreach (byte x in b) crc = s_Crc[(crc ^ x) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFF;
        }
    }
}
