/*
 * Turns string-keyed dictionaries into ExpandoObject graphs for dynamic member access, and renders
 * string dictionaries as key=value text. ToExpando recurses into nested dictionaries, including
 * dictionaries held directly inside collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace TordeRia
{
    public static class DictionaryExtensions
    {
        public static ExpandoObject ToExpando(this IDictionary<string, object> dictionary)
        {
            if (dictionary == null)
            {
                return null;
            }

            var expando = new ExpandoObject();
            IDictionary<string, object> expandoAsDictionary = expando;

            foreach (var kvp in dictionary)
            {
                // Nested dictionaries become nested expandos, so d.Address.City works through
                // dynamic access.
                if (kvp.Value is IDictionary<string, object>)
                {
                    var value = ToExpando((IDictionary<string, object>)kvp.Value);
                    expandoAsDictionary.Add(kvp.Key, value);
                }
                else if (kvp.Value is ICollection)
                {
                    // Any ICollection, such as an array or list, is copied into a new
                    // List<object>. Only its direct dictionary elements are converted; collections
                    // nested inside it are kept as they are.
                    var value = new List<object>();
                    foreach (var currentObject in (ICollection)kvp.Value)
                    {
                        var currentDictionary = currentObject as IDictionary<string, object>;
                        if (currentDictionary != null)
                        {
                            value.Add(currentDictionary.ToExpando());
                        }
                        else
                        {
                            value.Add(currentObject);
                        }
                    }

                    expandoAsDictionary.Add(kvp.Key, value);
                }
                else
                {
                    // Other values, strings included, are stored as they are under the same key.
                    expandoAsDictionary.Add(kvp);
                }
            }

            return expando;
        }

        public static string ToDescription(this Dictionary<string, string> dictionary)
        {
            // Pairs come in key enumeration order and each ends with Environment.NewLine, so {a:1,
            // b:2} gives "a=1", newline, "b=2", newline. An empty dictionary gives "" and null
            // gives null.
            return dictionary?.Keys.Aggregate("", (s, k) => s + k + "=" + dictionary[k] + Environment.NewLine);
        }
    }
}
