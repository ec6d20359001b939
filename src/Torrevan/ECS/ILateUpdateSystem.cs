namespace Torrevan.ECS
{
    /// <summary>
    /// Systems marked with this are also updated from TorrevanWorld.LateUpdate.
    /// </summary>
    public interface ILateUpdateSystem
    {
    }
}
