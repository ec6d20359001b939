/*
 * Config row that pairs a card rarity and level with a building gold bonus value.
 */
using System;
using Fenleno.Data;

namespace Torrevan.Data.Config
{
	[Serializable]
	public class CardBuildingBuffData : ItemCfgData
	{
		public int rarity;
		public int level;
		public BigNumber buildingGoldBuff;
	}
}
