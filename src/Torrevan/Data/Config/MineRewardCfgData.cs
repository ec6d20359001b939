/*
 * Config row linking a mine type and reward id to an item. IsNormal tests for the Norma type.
 */
using System;
using Torrevan.Data.Enum;

namespace Torrevan.Data.Config
{
	[Serializable]
	public struct MineRewardCfgData
	{
		public MineType mineType;
		public int rewardId;
		public ItemType itemType;
		public int itemId;
		public bool IsNormal()
		{
			return mineType == MineType.Norma;
		}
	}
}
