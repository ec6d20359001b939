/*
 * Keeps values in memory under string keys in masked form, with one dictionary per kind of value.
 * Each stored value is XORed byte by byte with a key generated once per instance. The same XOR
 * undoes the mask on read, because applying a key byte twice gives back the original byte. Floats
 * are masked through their bit pattern as a uint, and strings through their UTF-8 bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
namespace Fenleno.Data
{
    public class DataCache
    {
        private static DataCache instance;

        /// <summary>
        /// Each kind of value has its own dictionary, so one key can hold a byte, an int, a string
        /// and other kinds at the same time. Remove clears the key from all five.
        /// </summary>
        private Dictionary<string, byte[]> dictData = new Dictionary<string, byte[]>(50);
        private Dictionary<string, byte> dictByte = new Dictionary<string, byte>(100);
        private Dictionary<string, int> dictInt = new Dictionary<string, int>(100);
        private Dictionary<string, long> dictLong = new Dictionary<string, long>();
        private Dictionary<string, uint> dictUnit = new Dictionary<string, uint>(100);

        /// <summary>
        /// Eight bytes cover the widest masked value, a long. Ints and uints use the first four
        /// bytes, and single bytes use the first.
        /// </summary>
        private byte[] keys = new byte[8];
        private int keyLen;

        private DataCache()
        {
            Initialize();
        }

        public static DataCache Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataCache();
                }
                return instance;
            }
        }

        private void Initialize()
        {
            keyLen = keys.Length;
            byte[] randomBytes = new byte[keyLen];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }
            for (int i = 0; i < keyLen; i++)
            {
                // Maps each random byte into 1..254, so no key byte is zero and every masked byte
                // differs from its plain byte. Example: 0 gives 1, 253 gives 254, and 254 gives 1.
                keys[i] = (byte)(1 + randomBytes[i] % 254);
            }
        }

        private void SetValue(string key, byte[] value)
        {
            // Strings take this path. The array is masked into a new array, so the caller's bytes
            // stay unchanged.
            byte[] result = Encrypt(value);
            dictData[key] = result;
        }

        private byte[] GetValue(string key)
        {
            if (dictData.ContainsKey(key))
            {
                byte[] value = dictData[key];
                return Decrypt(value);
            }
            return null;
        }

        public void SetByte(string key, byte value)
        {
            dictByte[key] = EncryptByte(value);
        }

        public void SetInt(string key, int value)
        {
            dictInt[key] = EncryptInt(value);
        }

        public void SetLong(string key, long value)
        {
            dictLong[key] = EncryptLong(value);
        }

        public void SetFloat(string key, float value)
        {
            dictUnit[key] = EncryptUInt(FloatToUInt(value));
        }

        public void SetString(string key, string value)
        {
            byte[] v = Encoding.UTF8.GetBytes(value);
            SetValue(key, v);
        }

        public bool GetByte(string key, out byte value)
        {
            if (dictByte.ContainsKey(key))
            {
                value = EncryptByte(dictByte[key]);
                return true;
            }
            value = default;
            return false;
        }

        public bool GetInt(string key, out int value)
        {
            if (dictInt.ContainsKey(key))
            {
                value = EncryptInt(dictInt[key]);
                return true;
            }
            value = default;
            return false;
        }

        public bool GetLong(string key, out long value)
        {
            if (dictLong.ContainsKey(key))
            {
                value = EncryptLong(dictLong[key]);
                return true;
            }
            value = default;
            return false;
        }

        public bool GetFloat(string key, out float value)
        {
            if (dictUnit.ContainsKey(key))
            {
                // The mask is removed before the bits are read back as a float, which reverses the
                // order used in SetFloat.
                value = UIntToFloat(EncryptUInt(dictUnit[key]));
                return true;
            }
            value = default;
            return false;
        }

        public bool GetString(string key, out string value)
        {
            byte[] v = GetValue(key);
            if (v == null)
            {
                // A missing key gives false with an empty string, not null. Only the return value
                // tells a missing key apart from a stored empty string.
                value = string.Empty;
                return false;
            }
            value = Encoding.UTF8.GetString(v);
            return true;
        }

        private byte EncryptByte(byte data)
        {
            return (byte)(data ^ keys[0]);
        }

        private int EncryptInt(int data)
        {
            int value = 0;
            for (int i = 0; i < 4; i++)
            {
                // Takes byte i of data, XORs it with keys[i] and puts it back at the same
                // position. Example: with keys[0] equal to 0x5A, a low byte of 0x03 becomes 0x59,
                // and masking again restores 0x03.
                int temp = ((((data >> (i * 8)) & 0xff) ^ keys[i]) << (i * 8));
                value = value | temp;
            }
            return value;
        }

        private uint EncryptUInt(uint data)
        {
            uint value = 0;
            for (int i = 0; i < 4; i++)
            {
                uint temp = ((((data >> (i * 8)) & 0xff) ^ keys[i]) << (i * 8));
                value = value | temp;
            }
            return value;
        }

        private long EncryptLong(long data)
        {
            long value = 0;
            for (int i = 0; i < 8; i++)
            {
                // The shifts stay in long arithmetic, so all eight bytes, including the sign byte,
                // are masked and restored.
                long temp = ((((data >> (i * 8)) & 0xff) ^ keys[i]) << (i * 8));
                value = value | temp;
            }
            return value;
        }

        private byte[] Encrypt(byte[] data)
        {
            int klen = data.Length;
            byte[] result = new byte[klen];
            for (int i = 0; i < klen; i++)
            {
                // Key bytes repeat every keyLen bytes, so byte 9 of a string uses keys[1].
                result[i] = (byte)(data[i] ^ keys[i % keyLen]);
            }
            return result;
        }

        private byte[] Decrypt(byte[] data)
        {
            return Encrypt(data);
        }

        private string GetBytesInfo(byte[] data)
        {
            string info = string.Format("0x{0:X}", data[0]);
            for (int i = 1; i < data.Length; i++)
            {
                info += ("," + string.Format("0x{0:X}", data[i]));
            }
            return info;
        }

        public void Remove(string key)
        {
            if (dictData.ContainsKey(key))
            {
                dictData.Remove(key);
            }
            if (dictByte.ContainsKey(key))
            {
                dictByte.Remove(key);
            }
            if (dictInt.ContainsKey(key))
            {
                dictInt.Remove(key);
            }
            if (dictUnit.ContainsKey(key))
            {
                dictUnit.Remove(key);
            }
            if (dictLong.ContainsKey(key))
            {
                dictLong.Remove(key);
            }
        }

        public void Clear()
        {
            dictData.Clear();
            dictByte.Clear();
            dictInt.Clear();
            dictUnit.Clear();
            dictLong.Clear();
        }

        [StructLayout(LayoutKind.Explicit)]
        public struct IntUIntFloat
        {
            [FieldOffset(0)] public float FloatValue;
            [FieldOffset(0)] public uint UintValue;
            [FieldOffset(0)] public int IntValue;
        };
        [StructLayout(LayoutKind.Explicit)]
        struct UIntFloat    //把IntFloat拆分了一下，不使得用时为装箱操作
        {
            [FieldOffset(0)] public float FloatValue;
            [FieldOffset(0)] public uint IntValue;
        }
        /// <summary>
        /// One static instance serves both conversions. Each call writes one field and then reads
        /// the other.
        /// </summary>
        static UIntFloat s_uintFloat;

        public static float UIntToFloat(uint value)
        {
            // Writing one field of the overlaid struct and reading the other reinterprets the same
            // 4 bytes with no numeric conversion. For example, 1.0f gives 0x3F800000.
            s_uintFloat.IntValue = value;
            return s_uintFloat.FloatValue;
        }
        public static uint FloatToUInt(float value)
        {
            s_uintFloat.FloatValue = value;
            return s_uintFloat.IntValue;
        }
    }
}
