/*
 * Buff kinds: BuildingGold sits at -1, outside the 0 to 3 range of the others, and TotalCount
 * equals 4, one past the last value.
 */
using Torrevan.Data.Enum;

namespace Torrevan.Data.Enum
{
	public enum BuffType
	{
		BuildingGold = -1,
		BuyWorkerDiscount = 0,
		MineGold = 1,
		BaseFieldSpawnWorkerTime = 2,
		BuildingProduceGoldSpeed = 3,
		TotalCount,
	}
}
