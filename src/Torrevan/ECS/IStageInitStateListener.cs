/*
 * Receives a callback once stage initialization has finished.
 */
namespace Torrevan.ECS
{
    public interface IStageInitStateListener
    {
        void OnInitStageDidFinish();
    }
}
