/*
 * Item categories; TotalCount follows NewAdded, so it equals 7, the number of real categories.
 */
namespace Torrevan.Data.Enum
{
	public enum ItemType
	{
		Currency,
		Chest,
		Card,
        TimeSkip,
        Ticket,
        Buff,
        NewAdded,
        TotalCount,
	}
}
