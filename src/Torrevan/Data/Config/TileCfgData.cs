/*
 * A tile config entry: type code, id, size, prefab name and a comma-separated list of int
 * parameters.
 */
using System;
using Torrevan.Data.Enum;
using UnityEngine;
using Fenleno.Data;
using Fenleno.Utils;
using Random = System.Random;

namespace Torrevan.Data.Config
{
    [Serializable]
    public class TileCfgData
    {
        public int type;
        public int id;
        public int width;
        public int height;
        public string name;
        public string param;

        private int[] cachedParamIntArray;
        /// <summary>
        /// Parsed on first access and cached, so later changes to param are not seen.
        /// </summary>
        public int[] ParamIntArray => cachedParamIntArray ?? (cachedParamIntArray = StringTool.SplitToIntArray(param, ','));
        public EntityType EntityType => (EntityType)type;
    }
}
