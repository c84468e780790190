// Stands in for Nancy's collection extensions: request headers as a dictionary of value lists.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Nancy.Extensions
{
    public static class CollectionExtensions
    {
        public static IDictionary<string, IEnumerable<string>> ToDictionary(this NameValueCollection source)
        {
            var result = new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var key in source.AllKeys)
            {
                if (key != null)
                {
                    result[key] = source.GetValues(key) ?? new string[0];
                }
            }

            return result;
        }
    }
}
