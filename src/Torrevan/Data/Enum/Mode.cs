/*
 * Game modes: Main is zero and the default, Activity is one.
 */
namespace Torrevan.Data.Enum
{
    public enum Mode
    {
        Main = 0,
        Activity,
    }
}
