/*
 * Chest config that stores card lists and rarity weights as text and splits them into integer
 * arrays in Init. Code reading the array fields needs Init to have run first. Type tells fixed
 * contents apart from random rolls.
 */
using System;
using Torrevan.Data.Enum;

namespace Torrevan.Data.Config
{
	[Serializable]
	public class ChestCfgData : ItemCfgData
	{
		public enum Type
		{
			Fixed = 1,
			Random = 2,
		}
		public Type type;
		public int techCountMin;
		public int techCountMax;
		public int medal;
		public string immobilizationCard;
		/// <summary>
		/// Filled by Init from immobilizationCard, and null until Init runs.
		/// </summary>
		public int[][] immobilizationCards;

		public string immobilizationCardCount;
		public int[] immobilizationCardCounts;

		public int randomCardTotalCount;
		public int cardKindRarity0;
		public int floorCardRarity1;
		public int cardKindRarity1;
		public string weightRarity1;
		public int[] weightsRarity1;
		public int floorCardRarity2;
		public int cardKindRarity2;
		public string weightRarity2;
		public int[] weightsRarity2;
		public int floorCardRarity3;
		public int cardKindRarity3;
		public string weightRarity3;
		public int[] weightsRarity3;

		public int rewardId;
		public override void Init()
		{
			base.Init();
			itemType = ItemType.Chest;
			// The text is split on ';' into groups and each group on ',', giving one int array per
			// group.
			immobilizationCards = Fenleno.Utils.StringTool.SplitToIntArray2(immobilizationCard, ';', ',');
			immobilizationCardCounts = Fenleno.Utils.StringTool.SplitToIntArray(immobilizationCardCount, ',');

			// Each rarity tier's weight list is parsed separately, so tiers can have lists of
			// different lengths.
			weightsRarity1 = Fenleno.Utils.StringTool.SplitToIntArray(weightRarity1, ',');
			weightsRarity2 = Fenleno.Utils.StringTool.SplitToIntArray(weightRarity2, ',');
			weightsRarity3 = Fenleno.Utils.StringTool.SplitToIntArray(weightRarity3, ',');
		}
	}
}
