/*
 * Returns enum T's values as a typed sequence; Enum.GetValues throws when T isn't an enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeRia.Collections
{
    public static class EnumUtility
    {
        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
