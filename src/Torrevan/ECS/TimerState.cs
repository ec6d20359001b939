/*
 * Timer states: Disabled is zero and the default, followed by CountingDown and TimeUp.
 */
namespace Torrevan.ECS
{
    public enum TimerState
    {
        Disabled = 0,
        CountingDown,
        TimeUp
    }
}
