/*
 * Target platforms: iOS is zero and Android is one.
 */
namespace Torrevan.Common
{
    public enum OS
    {
        iOS = 0,
        Android
    }
}
