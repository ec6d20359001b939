/*
 * Card config whose rarity number builds its background icon name, tag icon name and rarity text
 * key. Init sets the item type to Card.
 */
using System;
using Torrevan.Data.Enum;

namespace Torrevan.Data.Config
{
	[Serializable]
	public class CardCfgData : ItemCfgData
	{
		public int rarity;
		public string BgIcon => "UI_CardBg_Rarity_" + rarity;
		public string TagIcon => "UI_CardTag_Rarity_" + rarity;
		public string RarityKey => "Rarity_" + rarity;
		public int stageStartShow;

		public string upgradeTitleIcon;

		/// <summary>
		/// Stays -1 unless the loaded data supplies a buff id.
		/// </summary>
		public int buffId = -1;
		public override void Init()
		{
			base.Init();
			itemType = ItemType.Card;
		}
	}
}
