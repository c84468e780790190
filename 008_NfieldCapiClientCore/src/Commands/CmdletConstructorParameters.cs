namespace Nfield.Capi.Client.Core.Commands
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Wraps a set of parameters as a dictionary. If the given value is a dictionary (of either type), its entries 
    /// are copied; otherwise the names and values of its properties are copied into a dictionary instance.
    /// </summary>
    public class CmdletConstructorParameters
    {
        private readonly Dictionary<string, object> _dictionary;

        /// <summary>
        /// The generic dictionary is tried first, then the non-generic one, then public properties;
        /// the first non-null result wins, so a generic dictionary is never read through its
        /// properties.
        /// </summary>
        public CmdletConstructorParameters(object values)
        {
            this._dictionary = //// IDictionary<string, object>?
                                FromGenericDictionary(values) ??

                                //// IDictionary?
                                FromDictionary(values) ??

                                FromObject(values);
        }

        private static Dictionary<string, object> FromGenericDictionary(object values)
        {
            var d = values as IDictionary<string, object>;
            if (d == null)
            {
                return null;
            }

            // Copies the entries, so later changes to the source do not show through.
            return new Dictionary<string, object>(d);
        }

        private static Dictionary<string, object> FromDictionary(object values)
        {
            var d = values as IDictionary;
            if (d == null)
            {
                return null;
            }

            // Cast fails if any key is not a string; duplicate keys cannot occur because they come
            // from a dictionary.
            var result = d.Keys
                .Cast<string>()
                .ToDictionary(k => k, k => d[k]);

            return result;
        }

        /// <summary>
        /// Takes anything and creates a new dictionary out of it's publicly
        /// accessible properties, using the properties' names as keys.
        /// </summary>
        private static Dictionary<string, object> FromObject(object values)
        {
            var dictionary = new Dictionary<string, object>();
            // Null input gives an empty dictionary rather than an error.
            if (values == null)
            {
                return dictionary;
            }

            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(values))
            {
                var propertyValue = property.GetValue(values);
                // Add throws if two properties report the same name.
                dictionary.Add(property.Name, propertyValue);
            }

            return dictionary;
        }

        /// <summary>
        /// Both views return the same inner instance, so changes made through one are visible
        /// through the other.
        /// </summary>
        public IDictionary ToDictionary()
        {
            return this._dictionary;
        }

        public IDictionary<string, object> ToGenericDictionary()
        {
            return this._dictionary;
        }
    }
}
