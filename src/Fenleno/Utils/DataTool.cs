using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Fenleno.Utils
{
    /// <summary>
    /// Data helpers: gzip of UTF-8 text (the save file and the config tables, readable with gzip),
    /// local values in PlayerPrefs, checksums and hashes, and the body encryption of network
    /// packages.
    /// </summary>
    public static class DataTool
    {
        #region 压缩

        public static byte[] CompressAndEncodeStringIntoBytes(string str)
        {
            MemoryStream memoryStream = new MemoryStream();
            using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(str);
                gzipStream.Write(bytes, 0, bytes.Length);
            }
            return memoryStream.ToArray();
        }

        public static string DecodeAndDecompressBytesIntoString(byte[] bytes)
        {
            MemoryStream memoryStream = new MemoryStream();
            using (GZipStream gzipStream = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            {
                CopyTo(gzipStream, memoryStream);
            }
            return Encoding.UTF8.GetString(memoryStream.ToArray());
        }

        public static void CopyTo(Stream src, MemoryStream dest)
        {
            byte[] buffer = new byte[4096];
            int count;
            while ((count = src.Read(buffer, 0, buffer.Length)) > 0)
            {
                dest.Write(buffer, 0, count);
            }
        }

        #endregion

        #region 本地数据

        /// <summary>
        /// The key under which a value is saved; keys are used as they are.
        /// </summary>
        public static string HandleKey(string key)
        {
            return key;
        }

        public static void SaveLocalStringData(string key, string value)
        {
            PlayerPrefs.SetString(HandleKey(key), value);
            PlayerPrefs.Save();
        }

        public static string LoadLocalStringData(string key, string defaultValue = "")
        {
            return PlayerPrefs.GetString(HandleKey(key), defaultValue);
        }

        public static void SaveLocalIntData(string key, int value)
        {
            PlayerPrefs.SetInt(HandleKey(key), value);
            PlayerPrefs.Save();
        }

        public static int LoadLocalIntData(string key, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(HandleKey(key), defaultValue);
        }

        /// <summary>
        /// PlayerPrefs holds no long, so it is stored as its decimal text.
        /// </summary>
        public static void SaveLocalLongData(string key, long value)
        {
            SaveLocalStringData(key, value.ToString());
        }

        public static long LoadLocalLongData(string key, long defaultValue = 0)
        {
            return long.TryParse(LoadLocalStringData(key), out long value) ? value : defaultValue;
        }

        public static void SaveLocalFloatData(string key, float value)
        {
            PlayerPrefs.SetFloat(HandleKey(key), value);
            PlayerPrefs.Save();
        }

        public static float LoadLocalFloatData(string key, float defaultValue = 0)
        {
            return PlayerPrefs.GetFloat(HandleKey(key), defaultValue);
        }

        public static void SaveLocalBoolData(string key, bool value)
        {
            SaveLocalIntData(key, value ? 1 : 0);
        }

        public static bool LoadLocalBoolData(string key, bool defaultValue = false)
        {
            return LoadLocalIntData(key, defaultValue ? 1 : 0) != 0;
        }

        #endregion

        #region 校验

        private static uint[] crc32Table;

        /// <summary>
        /// Standard CRC-32 (polynomial 0xEDB88320, as zip and gzip use), as an unsigned value.
        /// </summary>
        public static long GetCrc32(byte[] bytes, int offset, int count)
        {
            if (crc32Table == null)
            {
                uint[] table = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    }
                    table[i] = c;
                }
                crc32Table = table;
            }
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc = crc32Table[(crc ^ bytes[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }

        public static long GetCrc32(byte[] bytes)
        {
            return GetCrc32(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reverses the first len bytes in place; -1 reverses the whole array.
        /// </summary>
        public static void Reverse(ref byte[] bytes, int len)
        {
            Array.Reverse(bytes, 0, len < 0 ? bytes.Length : len);
        }

        public static byte[] GetMd5Bytes(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// The MD5 hash in lowercase hex.
        /// </summary>
        public static string GetMd5String(byte[] bytes)
        {
            return ToHexString(GetMd5Bytes(bytes));
        }

        /// <summary>
        /// The SHA-1 hash of the UTF-8 text, in lowercase hex.
        /// </summary>
        public static string GetSha1(string str)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return ToHexString(sha1.ComputeHash(Encoding.UTF8.GetBytes(str)));
            }
        }

        private static string ToHexString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        #endregion

        #region 加密

        /// <summary>
        /// Encrypts the first count bytes of the body that starts at start (all of it when it is
        /// shorter) by XOR with the key stream (count + i). The package header carries count as its
        /// encrypt value, so DecryptData can undo it; 0 leaves the data as it is.
        /// </summary>
        public static void EncryptData(ref byte[] data, int count, int start, int length)
        {
            int end = start + Math.Min(count, length);
            for (int i = start; i < end; i++)
            {
                data[i] ^= (byte)(count + i - start);
            }
        }

        /// <summary>
        /// Undoes EncryptData for a body that runs from startIndex to the end of data.
        /// </summary>
        public static void DecryptData(ref byte[] data, short encrypt, int startIndex)
        {
            EncryptData(ref data, encrypt, startIndex, data.Length - startIndex);
        }

        #endregion
    }
}
