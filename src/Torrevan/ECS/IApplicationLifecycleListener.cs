/*
 * Receives notifications when the application pauses, with the pause status, and when it quits.
 */
namespace Torrevan.ECS
{
    public interface IApplicationLifecycleListener
    {
        void OnApplicationPause( bool pauseStatus );
        void OnApplicationQuit(  );
    }
}
