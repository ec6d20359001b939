/*
 * Builds a jagged cell array from the flat data strings and records the ids of mine-well tiles.
 * EntityCfgData must already be initialized so that each cell can resolve its tile.
 */
using System;
using System.Collections.Generic;
using Torrevan.Data.Enum;

namespace Torrevan.Data.Config
{
	[Serializable]
	public class GridCfgData
	{
		public int width;
		public int height;
		public string[] data;
		public string comment;

		[NonSerialized]
		public CellCfgData[][] cells;

		[NonSerialized]
		public List<int> mineFieldIdList = new();

		public void Init(EntityCfgData entityCfgData)
		{
			cells = new CellCfgData[height][];
			int id = 0;
			// Rows are filled from the highest index down, so the first strings land in the last
			// row. With width 2 and height 2, data[0] and data[1] fill row 1 and data[2] and
			// data[3] fill row 0.
			for (int row = height - 1; row >= 0; row--)
			{
				var rowCells = new CellCfgData[width];
				cells[row] = rowCells;
				for (int col = 0; col < width; col++)
				{
					var cell = new CellCfgData(data[id++], entityCfgData);
					rowCells[col] = cell;
					if (cell.tile?.EntityType == EntityType.MineWells)
					{
						mineFieldIdList.Add(cell.tile.id);
					}
				}
			}
		}
	}
}
