/*
 * Path-finding roles with explicit values; Null is -1 and no member is zero, so a default value
 * matches no named role.
 */
namespace Torrevan.PathFinding
{
    public enum PathFindingEntityType
    {
        Null = -1,
        AI = 1,
        Obstacle = 2,
        Target = 3
    }
}
