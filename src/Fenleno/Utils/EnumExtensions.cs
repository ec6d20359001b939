/*
 * Exposes Tool.GetEnumStrValue as an extension method that can be called on any enum value.
 */
using System;

namespace Fenleno.Utils
{
    public static class EnumExtensions
    {
        public static string GetEnumStrValue(this Enum enumValue)
        {
            return Tool.GetEnumStrValue(enumValue);
        }
    }
}
