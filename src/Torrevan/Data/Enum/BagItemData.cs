/*
 * ECS buffer element for a bag item that converts implicitly to and from comma-separated text. The
 * number of fields depends on the item type: cards carry rarity and level, buffs carry level, and
 * other types carry only type, id and count.
 */
using Unity.Entities;
using Fenleno.Data;
using System;

namespace Torrevan.Data.Enum
{
	public struct BagItemData : IBufferElementData
	{
		public ItemType itemType; // 类型

		public int id; // 物品id
		public BigNumber count; // 数量

		public int rarity; // 卡片稀有度
		public int level; // buff 等级

		public static implicit operator string(BagItemData bagItemData)
		{
			switch (bagItemData.itemType)
			{
				case ItemType.Card:
					// Card example: type 1, id 7, count 3, rarity 2, level 4 gives "1,7,3,2,4", if
					// Card's numeric value is 1.
					return string.Format("{0},{1},{2},{3},{4}", (int)bagItemData.itemType, bagItemData.id, bagItemData.count, bagItemData.rarity, bagItemData.level); // itemType, id, count, rarity, level
				case ItemType.Buff:
					return string.Format("{0},{1},{2},{3}", (int)bagItemData.itemType, bagItemData.id, bagItemData.count, bagItemData.level); // itemType, id, count, level
				default:
					return string.Format("{0},{1},{2}", (int)bagItemData.itemType, bagItemData.id, bagItemData.count); // itemType, id, count
			}
		}

		public static implicit operator BagItemData(string str)
		{
			// Parsing follows the same field order as the string conversion above.
			var values = str.Split(",");
			try
			{
				BagItemData result = new BagItemData
				{
					itemType = (ItemType)int.Parse(values[0]),
					id = int.Parse(values[1]),
					count = BigNumber.Parse(values[2]),
				};
				switch (result.itemType)
				{
					case ItemType.Card:
						// A missing trailing field becomes -1, so short strings still parse.
						result.rarity = values.Length > 3 ? int.Parse(values[3]) : -1;
						result.level = values.Length > 4 ? int.Parse(values[4]) : -1;
						break;
					case ItemType.Buff:
						result.level = values.Length > 3 ? int.Parse(values[3]) : -1;
						break;
				}
				return result;
			}
			catch (Exception)
			{
				throw new ArgumentException($"String转换BagItem失败：{str}");
			}
		}

		/// <summary>
		/// Id 12 and type 3 give 1203.
		/// </summary>
		public readonly int GetCustomHashCode()
		{
			return id * 100 + (int)itemType;
		}

		/// <summary>
		/// Count is never compared. Cards match on id and rarity, ignoring level. Buffs match on id
		/// and level. Other types match on id only.
		/// </summary>
		public readonly bool IsSameInPocket(BagItemData other)
		{
			if (itemType != other.itemType)
			{
				return false;
			}
			switch (itemType)
			{
				case ItemType.Card:
					{
						return id == other.id && rarity == other.rarity;
					}
				case ItemType.Buff:
					{
						return id == other.id && level == other.level;
					}
				default:
					{
						return id == other.id;
					}
			}
		}
	}
}
