/*
 * Language choice for this namespace: English is zero and Chinese is one.
 */
namespace Torrevan.Common
{
    public enum Language
    {
        English,
        Chinese
    }
}
