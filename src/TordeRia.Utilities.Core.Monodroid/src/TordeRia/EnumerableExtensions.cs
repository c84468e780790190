/*
 * Adds one key-value pair to the end of a sequence of string pairs without changing the source.
 * The result is lazy and does not check whether the key already exists.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace TordeRia
{
    public static class EnumerableExtensions 
    {
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public static IEnumerable<KeyValuePair<string, string>> Append(this IEnumerable<KeyValuePair<string, string>> enumerable, string key, string value)
        {
            return (enumerable.Concat(new[] { new KeyValuePair<string, string>(key, value) }));
        }
    }
}
