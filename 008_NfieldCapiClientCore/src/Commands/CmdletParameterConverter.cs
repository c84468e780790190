/*
 * Turns loosely typed cmdlet parameters into a string-keyed dictionary with capitalized keys. It
 * accepts a generic string-to-object dictionary, a non-generic dictionary, or any object whose
 * properties are read. The first converter that accepts the input wins, and a null input yields an
 * empty dictionary.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using TordeRia;

    public static class CmdletParameterConverter
    {
        /// <summary>
        /// Returns null for anything that is not an IDictionary&lt;string, object&gt;, so the next
        /// converter can try it.
        /// </summary>
        private static Dictionary<string, object> FromGenericDictionary(object values)
        {
            var dictionary = values as IDictionary<string, object>;
            if (dictionary == null)
            {
                return null;
            }

            // Capitalize keys in case of JSON-like objects which are in formal "camelCase"
            return dictionary.ToDictionary(kvp => kvp.Key.Capitalize(), kvp => kvp.Value);
        }

        private static Dictionary<string, object> FromDictionary(object values)
        {
            // Cast<string> throws InvalidCastException if any key is not a string.
            var dictionary = values as IDictionary;
            if (dictionary == null)
            {
                return null;
            }

            // Capitalize keys in case of JSON-like objects which are in formal "camelCase"
            return dictionary.Keys.Cast<string>().ToDictionary(k => k.Capitalize(), k => dictionary[k]);
        }

        /// <summary>
        /// Reads public properties through TypeDescriptor, which covers anonymous objects such as
        /// new { surveyId = "s1" }.
        /// </summary>
        private static Dictionary<string, object> FromObject(object values)
        {
            var result = new Dictionary<string, object>();
            if (values != null)
            {
                // Anonymous object, take property descriptors and read values
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(values);
                foreach (PropertyDescriptor p in properties)
                {
                    object value = p.GetValue(values);
                    // Add throws if two property names give the same capitalized key.
                    result.Add(p.Name.Capitalize(), value);
                }
            }

            return result;
        }

        /// <summary>
        /// The order matters because a Dictionary&lt;string, object&gt; is also an IDictionary. For
        /// null, the first two converters return null and FromObject returns an empty dictionary.
        /// </summary>
        public static IDictionary<string, object> Convert(object values)
        {
            return FromGenericDictionary(values) ?? FromDictionary(values) ?? FromObject(values);
        }
    }
}
