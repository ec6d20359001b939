/*
 * Parses one grid cell's comma-separated integers into a tile and optional mine type, level, chest
 * id and auto level, keeping defaults for fields that are absent.
 */
using System;
using Fenleno.Utils;
using Torrevan.Data.Enum;

namespace Torrevan.Data.Config
{
	[Serializable]
	public struct CellCfgData
	{
		public bool isEmpty;
		public string data;
		public TileCfgData tile;
		public MineType mineType;
		public int level;
		public int chestId;
		public int mineFieldCardAutoLevel;
		public CellCfgData(string data, EntityCfgData entityCfgData)
		{
			this.data = data;
			isEmpty = string.IsNullOrEmpty(data);
			mineType = MineType.Norma;
			level = 0;
			chestId = -1;
			mineFieldCardAutoLevel = 1;
			if (!isEmpty)
			{
				// The fields are read in order. "0,2,5,3" gives type 0, mine type 2, the tile for
				// (0,5) and level 3. "1,5,2" gives the tile for (1,5) and level 2. Only type 0
				// reads a mine type.
				int[] subIndexes = data.SplitToIntArray(',');
				int dataIndex = 0;
				if (subIndexes.Length > dataIndex)
				{
					int type = subIndexes[dataIndex++];
					if (type == 0 && subIndexes.Length > dataIndex)
					{
						mineType = (MineType)subIndexes[dataIndex++];
					}
					tile = entityCfgData.GetTile(type, subIndexes[dataIndex++]);
					if (subIndexes.Length > dataIndex)
					{
						level = subIndexes[dataIndex++];
					}
					if (subIndexes.Length > dataIndex)
					{
						chestId = subIndexes[dataIndex++];
					}
					if (subIndexes.Length > dataIndex)
					{
						mineFieldCardAutoLevel = subIndexes[dataIndex];
					}
				}
				else
				{
					tile = null;
				}
			}
			else
			{
				tile = null;
			}
		}
	}
}
