/*
 * Stores int, float, byte and bool values as uints XORed with keys that each instance draws at
 * random. Values live at slot indexes handed out in random order. Init must be called before
 * Instance is used. GetSlotIndex supplies an index, optionally tied to a name so the same name
 * returns the same slot. Callers then use the matching typed Set and Get pair on it. Encrypt and
 * Decrypt apply the uint key to values held outside the list. Reset and Init draw new keys, so
 * data from before no longer decodes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenleno.Data
{
    public class DataGuard
    {
        /// <summary>
        /// Slots are opened in blocks of this size, and a random free position is picked within the
        /// current block.
        /// </summary>
        private const int SLOT_RANDOM_RANGE = 64;

        private static DataGuard instance = null;

        /// <summary>
        /// 存储key和index的对应关系,使用key查value,必须知道key的值才能找到value
        /// 比如使用类名,全限定类名,唯一id等作为key
        /// </summary>
        private Dictionary<string, int> dictNameKeyToIndex = new Dictionary<string, int>();

        /// <summary>
        /// One stored uint for each slot index. It grows by a whole block at a time.
        /// </summary>
        private List<uint> listData = new List<uint>();


        /// <summary>
        /// Marks the taken positions (1) in the current block only. It is reset when a new block
        /// opens, so earlier blocks are not tracked here.
        /// </summary>
        private byte[] slotFlag = new byte[SLOT_RANDOM_RANGE];

        /// <summary>
        /// Key for SetByte, SetBool, GetByte and GetBool. The uint key below serves int, float and
        /// every Encrypt and Decrypt method.
        /// </summary>
        private byte encryptKeyByte;

        private uint encryptKeyUInt;


        private int newSlotRangeStartIndex;

        private int newSlotRangeEndIndex;

        private System.Random random;

        private List<int> newSlotTmpList = new List<int>();

        /// <summary>
        /// Indexes returned through FreeSlot. Only the parameterless GetSlotIndex reuses them, and
        /// NewSlot never does.
        /// </summary>
        private List<int> freeSlotIndexes = new List<int>();

        private bool isShowExceptionLog = true;

        private DataGuard()
        {
            Initialize();
        }

        public static void Init()
        {
            // Replaces any earlier instance, with new keys and empty slots.
            instance = new DataGuard();
        }

        public static bool IsInited => instance != null;
        public static DataGuard Instance
        {
            get
            {
                if (IsInited == false)
                {
                    throw new Exception("DataGuard instance not created, yout should call DataGuard.Init() first.");
                }

                return instance;
            }
        }

        /// <summary>
        /// Runs in the constructor and in Reset, and expects listData to be empty so that index i
        /// maps to slot i.
        /// </summary>
        private void Initialize()
        {
            random = new System.Random();

            // Next(1, 255) returns 1 to 254, so no key byte is ever zero.
            encryptKeyByte = (byte)(random.Next(1, 255));
            // Each draw fills one byte of the key; bytes 0x12, 0x34, 0x56, 0x78 give 0x12345678.
            encryptKeyUInt = (uint)((byte)random.Next(1, 255) << 24);
            encryptKeyUInt += (uint)((byte)random.Next(1, 255) << 16);
            encryptKeyUInt += (uint)((byte)random.Next(1, 255) << 8);
            encryptKeyUInt += (byte)random.Next(1, 255);

            //初始化槽值范围
            newSlotRangeStartIndex = 0;
            // The end index is only read by GetSlotInfo.
            newSlotRangeEndIndex = newSlotRangeStartIndex + SLOT_RANDOM_RANGE - 1;


            //申请槽
            for (int i = 0; i < SLOT_RANDOM_RANGE; i++)
            {
                listData.Add(0);
                slotFlag[i] = 0;
            }
        }

        /// <summary>
        /// Negative indexes are ignored.
        /// </summary>
        public void FreeSlot(int index)
        {
            if (index < 0)
            {
                return;
            }

            freeSlotIndexes.Add(index);
        }

        /// <summary>
        /// Indexes and name mappings handed out earlier now point into a fresh, zeroed block 0.
        /// Values from Encrypt made before Reset decode differently after it.
        /// </summary>
        public void Reset()
        {
            freeSlotIndexes.Clear();
            dictNameKeyToIndex.Clear();
            listData.Clear();
            Initialize();
        }

        public int GetSlotIndex()
        {
            int returnSlotIndex;
            if (freeSlotIndexes.Count > 0)
            {
                // A random freed index is reused before a new slot is opened.
                int rndIndex = random.Next(0, freeSlotIndexes.Count);
                returnSlotIndex = freeSlotIndexes[rndIndex];
                freeSlotIndexes.RemoveAt(rndIndex);
            }
            else
            {
                returnSlotIndex = NewSlot();
            }


            return returnSlotIndex;
        }

        /// <summary>
        /// A name keeps its index until Reset. A new name always gets a new slot and never a freed
        /// one.
        /// </summary>
        public int GetSlotIndex(string nameKey)
        {
            if (dictNameKeyToIndex.ContainsKey(nameKey))
            {
                return dictNameKeyToIndex[nameKey];
            }

            int returnSlotIndex = NewSlot();

            dictNameKeyToIndex.Add(nameKey, returnSlotIndex);

            return returnSlotIndex;
        }


        /// <summary>
        /// Collects the free positions of the current block, picks one at random, marks it, and
        /// returns the block start plus that position. When the block is full, it appends a zeroed
        /// block, moves the start forward and recurses once into the fresh block. Example: with 0
        /// to 63 taken, the result is between 64 and 127.
        /// </summary>
        private int NewSlot()
        {
            newSlotTmpList.Clear();

            for (int i = 0; i < SLOT_RANDOM_RANGE; i++)
            {
                if (slotFlag[i] == 0)
                {
                    newSlotTmpList.Add(i);
                }
            }


            if (newSlotTmpList.Count > 0)//当前范围中是否有空闲可用的槽
            {
                int rndSlotIndex = newSlotTmpList[random.Next(0, newSlotTmpList.Count)];

                slotFlag[rndSlotIndex] = 1;

                return newSlotRangeStartIndex + rndSlotIndex;
            }
            else//生成下一个范围
            {
                newSlotRangeStartIndex += SLOT_RANDOM_RANGE;
                newSlotRangeEndIndex = newSlotRangeStartIndex + SLOT_RANDOM_RANGE - 1;

                for (int i = 0; i < SLOT_RANDOM_RANGE; i++)
                {
                    listData.Add(0);
                    slotFlag[i] = 0;
                }

                return NewSlot();
            }
        }

        public void SetByte(int index, byte value)
        {
            // The index must come from GetSlotIndex, since the List indexer throws outside
            // listData.
            listData[index] = (uint)(value ^ encryptKeyByte);
        }

        public void SetBool(int index, bool value)
        {
            listData[index] = (uint)((byte)(value ? 1 : 0) ^ encryptKeyByte);
        }

        public void SetInt(int index, int value)
        {
            // The cast keeps the bits, so -1 is stored as 0xFFFFFFFF XOR the key.
            uint temp = (uint)value;
            temp = temp ^ encryptKeyUInt;
            listData[index] = temp;
        }

        public void SetFloat(int index, float value)
        {
            // Read back through DataCache.UIntToFloat with the same key in GetFloat.
            uint temp = DataCache.FloatToUInt(value);
            temp = temp ^ encryptKeyUInt;
            listData[index] = temp;
        }



        public bool GetByte(int index, out byte value)
        {
            try
            {
                // Only the low byte of the stored uint is used, matching SetByte.
                value = (byte)((byte)listData[index] ^ encryptKeyByte);
                return true;
            }
            catch (UnityException ex)
            {
                if (isShowExceptionLog)
                {
                    Debug.Log("DataGuardGetByte : " + ex.Message);
                }

                value = 0;
                return false;
            }
        }

        public bool GetBool(int index, out bool value)
        {
            try
            {
                // Any nonzero decoded byte reads as true.
                value = ((byte)listData[index] ^ encryptKeyByte) != 0;
                return true;
            }
            catch (UnityException ex)
            {
                if (isShowExceptionLog)
                {
                    Debug.Log("DataGuardGetBool : " + ex.Message);
                }

                value = false;
                return false;
            }
        }

        public bool GetInt(int index, out int value)
        {
            try
            {
                value = (int)(listData[index] ^ encryptKeyUInt);
                return true;
            }
            catch (UnityException ex)
            {
                if (isShowExceptionLog)
                {
                    Debug.Log("DataGuardGetInt : " + ex.Message);
                }

                value = 0;
                return false;
            }
        }

        public bool GetFloat(int index, out float value)
        {
            try
            {
                float temp = DataCache.UIntToFloat(listData[index] ^ encryptKeyUInt);
                value = temp;
                return true;
            }
            catch (UnityException ex)
            {
                if (isShowExceptionLog)
                {
                    Debug.Log("DataGuardGetFloat : " + ex.Message);
                }

                value = 0;
                return false;
            }
        }








        /// <summary>
        /// Uses the uint key, so the result must go back through DecryptBool of the same instance
        /// and keys.
        /// </summary>
        public uint EncryptBool(bool bValue)
        {
            uint b = 0;
            if (bValue) b = 1;

            b = b ^ encryptKeyUInt;

            return b;
        }

        public uint EncryptByte(byte bValue)
        {
            uint b = bValue;

            b = b ^ encryptKeyUInt;

            return b;
        }

        public uint EncryptInt(int iValue)
        {
            uint i = (uint)iValue;

            i = i ^ encryptKeyUInt;

            return i;
        }

        public uint EncryptFloat(float fValue)
        {
            uint ui = DataCache.FloatToUInt(fValue);

            ui = ui ^ encryptKeyUInt;

            return ui;
        }



        public bool DecryptBool(uint data)
        {
            return (data ^ encryptKeyUInt) != 0;
        }

        /// <summary>
        /// Only the low 8 bits survive the final cast, so this reverses EncryptByte's low byte.
        /// </summary>
        public byte DecryptByte(uint data)
        {
            return (byte)((byte)data ^ encryptKeyUInt);
        }

        public float DecryptFloat(uint data)
        {
            uint ui = data ^ encryptKeyUInt;
            return DataCache.UIntToFloat(ui);
        }

        public int DecryptInt(uint data)
        {
            return (int)(data ^ encryptKeyUInt);
        }


        /// <summary>
        /// A debug string of the current block range and its flags, for example "64=&gt;127:1,0,…"
        /// with 64 flags.
        /// </summary>
        public string GetSlotInfo()
        {
            string t = newSlotRangeStartIndex + "=>" + newSlotRangeEndIndex + ":" + slotFlag[0];
            for (int i = 1; i < slotFlag.Length; i++)
            {
                t += "," + slotFlag[i];
            }

            return t;
        }

    }
}
