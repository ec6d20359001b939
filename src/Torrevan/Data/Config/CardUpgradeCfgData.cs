/*
 * Config row that pairs a card rarity and level with two upgrade count values.
 */
using System;
using Fenleno.Data;

namespace Torrevan.Data.Config
{
	[Serializable]
	public class CardUpgradeCfgData
	{
		public int rarity;
		public int level;
		public int upgradeCount;
		public BigNumber upgradeTechCount;
	}
}
