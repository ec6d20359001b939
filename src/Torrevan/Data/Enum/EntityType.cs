/*
 * Entity kinds: Null is -1, gameplay kinds run from 0 to 12, and Cell through PathFindingEntity
 * are fixed at 99 to 103.
 */
using Torrevan.Data.Enum;

namespace Torrevan.Data.Enum
{
	public enum EntityType
	{
		Null = -1,
		Mine = 0,
		Obstacle	,
		MineField,
		BaseField,
		CheckPoint,
		Exit,
		UnloadPoint,
		MineWells,
		Supply,
		Worker,
		WorkerRenderer,
		Bomb,
		Reward,
		Cell = 99,
		UIElement = 100,
		Effect = 101,
		PathFinder = 102,
		PathFindingEntity = 103
	}
}
