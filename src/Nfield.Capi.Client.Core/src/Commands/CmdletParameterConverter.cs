/*
 * Turns an arbitrary parameter value into a dictionary of named values. A generic string-keyed
 * dictionary is copied, a non-generic dictionary is read key by key, and any other object is read
 * through its properties, with every key passed through Capitalize. A null value falls through all
 * three and gives an empty dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    public static class CmdletParameterConverter
    {
        private static Dictionary<string, object> FromGenericDictionary(object values)
        {
            // A Dictionary<string, object> matches here first, even though it also implements the
            // non-generic IDictionary.
            var dictionary = values as IDictionary<string, object>;
            if (dictionary == null)
            {
                return null;
            }

            // ToDictionary throws ArgumentException if two keys become equal after Capitalize.
            return dictionary.ToDictionary(kvp => kvp.Key.Capitalize(), kvp => kvp.Value);
        }

        private static Dictionary<string, object> FromDictionary(object values)
        {
            var dictionary = values as IDictionary;
            if (dictionary == null)
            {
                return null;
            }

            // Every key must be a string; Cast<string> throws InvalidCastException otherwise.
            return dictionary.Keys.Cast<string>().ToDictionary(k => k.Capitalize(), k => dictionary[k]);
        }

        private static Dictionary<string, object> FromObject(object values)
        {
            var dictionary = new Dictionary<string, object>();
            if (values != null)
            {
                // TypeDescriptor reads the object's properties. For example, an anonymous object
                // new { surveyId = "S1" } gives one entry holding "S1" under the capitalized
                // property name.
                foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(values))
                {
                    var value = descriptor.GetValue(values);
                    dictionary.Add(descriptor.Name.Capitalize(), value);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// The checks run from most to least specific, and the first one that does not return null
        /// wins.
        /// </summary>
        public static IDictionary<string, object> Convert(object values)
        {
            return FromGenericDictionary(values) ?? FromDictionary(values) ?? FromObject(values);
        }
    }
}
