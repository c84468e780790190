using System;

namespace TordeRia
{
    public static class EnumExtensions
    {
        /// <summary>
        /// True when every bit of flag is set in value.
        /// </summary>
        public static bool Has<T>(this T value, T flag) where T : struct, Enum
        {
            return value.HasFlag(flag);
        }

        /// <summary>
        /// True when value is exactly other.
        /// </summary>
        public static bool Is<T>(this T value, T other) where T : struct, Enum
        {
            return value.Equals(other);
        }
    }
}
