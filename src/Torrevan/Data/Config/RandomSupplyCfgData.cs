/*
 * One row of a random supply table, grouped by pool and weighted. Its text param is parsed lazily
 * on first read, either as a float or as a comma-separated int array, and the parsed value is
 * cached for later reads.
 */
using System;
using System.Globalization;
using UnityEngine;
using Torrevan.Audio;
using Torrevan.Common;
using Torrevan.Data.Enum;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.Data.Config
{
    //随机补给配置表数据
    [Serializable]
    public class RandomSupplyCfgData
    {
        public enum Type
        {
            Gold,
            Entity
        }
        
        public int uid;                     // 在所有随机补给表中的唯一ID, 用于发包.
        public int poolId;                 // 卡池ID
        public Type type;                 // 随机补给类型，用于定位相应的配置表
        public string comment;              // 注释
        public bool isAD;                 // 是否是广告
        public string param;              // 类型对应的参数
        public int weight;                // 随机权重

        /// <summary>
        /// float.MaxValue means the param has not been parsed yet, and the subtraction test below
        /// passes for that value. A failed TryParse stores 0 and logs once; later reads return 0
        /// without parsing again.
        /// </summary>
        private float cachedParamFloatValue = float.MaxValue;
        public float ParamFloatValue
        {
            get
            {
                if (float.MaxValue - cachedParamFloatValue < 0.0001f &&
                    !float.TryParse(param, NumberStyles.Float, CultureInfo.InvariantCulture, out cachedParamFloatValue))
                {
                    Debug.LogError($"RandomSupplyCfgData parse float param value failed, param:{param} comment:{comment}");
                }
                return cachedParamFloatValue;
            }
        }
        
        private int[] cachedParamIntValue;
        /// <summary>
        /// The split runs once, and every later read returns the same array.
        /// </summary>
        public int[] ParamIntArray => cachedParamIntValue ?? (cachedParamIntValue = StringTool.SplitToIntArray(param, ','));

        /// <summary>
        /// Entity rows pack two ints into param. For example, "4,2" gives (EntityType)4 and a level
        /// offset of 2, so param must hold at least two values.
        /// </summary>
        public EntityType SpawnEntityType => (EntityType) ParamIntArray[0];
        public int SpawnEntityLevelOffset => ParamIntArray[1];
    }
}
