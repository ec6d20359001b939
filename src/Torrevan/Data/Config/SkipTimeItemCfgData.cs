/*
 * Item config row that adds skipSeconds, the seconds this item fast-forwards.
 */
using System;
using UnityEngine;
using Torrevan.Audio;
using Torrevan.Common;
using Torrevan.Data.Enum;

namespace Torrevan.Data.Config
{
    [Serializable]
    public class SkipTimeItemCfgData : ItemCfgData 
    {
        public int skipSeconds;      // 快进时间（秒）
    }
}
