/*
 * Buff config that parses its comma-separated param string once, on first use, into float and
 * BigNumber arrays. Each getter returns the entry for a 1-based level, clamped to the array
 * bounds, and logs an error and returns zero when the param list is empty.
 */
using System;
using Unity.Mathematics;
using Fenleno.Data;
using Fenleno.Utils;
using Torrevan.Data.Enum;

namespace Torrevan.Data.Config
{
	[Serializable]
	public class BuffCfgData: ItemCfgData
	{
		public BuffType buffType;
		string cachedBuffTypeKey;
		/// <summary>
		/// Built once from the enum's numeric value, for example buffType 3 gives "buffType_3".
		/// </summary>
		public string BuffTypeKey => cachedBuffTypeKey ??= $"buffType_{(int)buffType}";

		public string param;
		private float[] cachedFloatValues;
		private float[] ParamFloatValues => cachedFloatValues ??= param.SplitToFloatArray(',');
		public float GetParamFloatValue(int level)
		{
			if (ParamFloatValues.Length == 0)
			{
				UnityEngine.Debug.LogError($"BuffCfgData GetParamFloatValue fail with empty param, param:{param} buffId:{id}");
				return 0f;
			}
			// With param "1.5,2,3", level 0 clamps to 1 and returns 1.5, and level 9 clamps to 3
			// and returns 3.
			level = math.clamp(level, 1, ParamFloatValues.Length);
			return ParamFloatValues[level - 1];
		}

		private BigNumber[] cachedBigNumberValues;
		private BigNumber[] ParamBigNumberValues
		{
			get
			{
				if (cachedBigNumberValues == null)
				{
					string[] paramStrings = param.SplitToArray(',', StringSplitOptions.RemoveEmptyEntries);
					cachedBigNumberValues = new BigNumber[paramStrings.Length];
					// If one entry fails to parse, the error is logged and the array keeps its
					// full length. Entries from the failing one onward stay default, and the
					// result is still cached, so parsing is not retried.
					try
					{
						for (int i = 0; i < paramStrings.Length; i++)
						{
							cachedBigNumberValues[i] = BigNumber.Parse(paramStrings[i]);
						}
					}
					catch
					{
						UnityEngine.Debug.LogError($"BuffCfgData failed to get BigNumber param value, param:{param} buffId:{id}");
					}
				}
				return cachedBigNumberValues;
			}
		}
		public BigNumber GetParamBigNumberValue(int level)
		{
			if (ParamBigNumberValues.Length == 0)
			{
				UnityEngine.Debug.LogError($"BuffCfgData GetParamBigNumberValue fail with empty param, param:{param} buffId:{id}");
				return (BigNumber)0f;
			}
			level = math.clamp(level, 1, ParamBigNumberValues.Length);
			return ParamBigNumberValues[level - 1];
		}
	}
}
