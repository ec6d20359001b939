/*
 * Keeps per-cell stage state in four dictionaries keyed by int2 grid positions. Health lookups
 * return -1 when entering a new stage, the stored value when present, and 0 otherwise.
 */
using Unity.Mathematics;
using System.Collections.Generic;
using Fenleno.Data;
using Torrevan.ECS;

namespace Torrevan.Data.PlayerData
{
	public class TorrevanPlayerData
	{
		public readonly Dictionary<int2, BigNumber> storageHealthDatas = new();
		public readonly Dictionary<int2, CheckPointData.State> storageCheckPointDatas = new();
		public readonly Dictionary<int2, MineWellsData.State> storageMineWellsDatas = new();
		public readonly Dictionary<int2, float3> storageBuildingDatas = new();

		public void ClearStorageData()
		{
			storageHealthDatas.Clear();
			storageCheckPointDatas.Clear();
			storageMineWellsDatas.Clear();
			storageBuildingDatas.Clear();
		}

		public BigNumber GetStoredHealthData(int row, int col, bool isEnterNewStage = false)
		{
			// The int2 is built as (col, row), so x is the column. Code that passes an int2
			// directly must use the same order.
			return GetStoredHealthData(new int2(col, row), isEnterNewStage);
		}

		public BigNumber GetStoredHealthData(int2 position, bool isEnterNewStage = false)
		{
			if (isEnterNewStage) // 到下一个关卡则不读取
				return -1;

			if (storageHealthDatas.TryGetValue(position, out BigNumber healthData))
			{
				return healthData;
			}
			// 0 for a cell with no entry keeps it separate from the -1 returned for a new stage.
			return 0;
		}
	}
}
