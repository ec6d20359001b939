/*
 * Scene kinds with explicit values; Null is zero and so is the default.
 */
namespace Torrevan.UI
{
    public enum SceneType
    {
        Null = 0,
        Launcher = 1,
        Game = 2
    }
}
