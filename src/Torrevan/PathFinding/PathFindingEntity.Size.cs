using Torrevan.Display;

namespace Torrevan.PathFinding
{
    public partial class PathFindingEntity : DisplayerBase
    {
        /// <summary>
        /// Size in cells; does nothing here. Obstacles resize their collider, agents their radius.
        /// </summary>
        public virtual void SetSize(float width, float height)
        { }
    }
}
