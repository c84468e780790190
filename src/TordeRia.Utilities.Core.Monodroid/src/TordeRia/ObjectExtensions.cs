/*
 * Flattens an object into a string-keyed dictionary of its values, optionally lowering or raising
 * the first letter of each key. All four public entry points go through Convert. Convert tries a
 * generic string-object dictionary first, then a non-generic dictionary, and finally reads the
 * object's properties through TypeDescriptor. The returned Dictionary serves both as IDictionary
 * and as IDictionary<string, object>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace TordeRia
{
    /// <summary>
    /// Selects how DetermineConverter rewrites each key. Any value other than the two named
    /// conversions leaves keys unchanged.
    /// </summary>
    public enum PropertyNameConversionOption
    {
        NoConversion,
        ToLowercaseFirstLetter,
        ToUppercaseFirstLetter
    }

    public static class ObjectExtensions
    {
        public static IDictionary ToPropertyDictionary(this object value)
        {
            return ToPropertyDictionary(value, PropertyNameConversionOption.NoConversion);
        }

        public static IDictionary ToPropertyDictionary(this object value, PropertyNameConversionOption conversionOption)
        {
            return Convert(value, conversionOption);
        }

        public static IDictionary<string, object> ToGenericPropertyDictionary(this object value)
        {
            return Convert(value, PropertyNameConversionOption.NoConversion);
        }

        public static IDictionary<string, object> ToGenericPropertyDictionary(this object value, PropertyNameConversionOption conversionOption)
        {
            return Convert(value, conversionOption);
        }

        static Dictionary<string, object> Convert(object value, PropertyNameConversionOption conversionOption)
        {
            var conversion = DetermineConverter(conversionOption);
            // Each step returns null when value is not of its kind, so the ?? chain falls through
            // to the next step. FromObject never returns null, so neither does Convert.
            return FromGenericDictionary(value, conversion) ?? FromDictionary(value, conversion) ?? FromObject(value, conversion);
        }

        static Dictionary<string, object> FromGenericDictionary(object value, Func<string, string> converter)
        {
            var dictionary = value as IDictionary<string, object>;

            // Keys pass straight to the chosen converter, so with NoConversion "name" stays
            // "name". Two keys that the converter maps to the same key make ToDictionary throw.
            return dictionary?.ToDictionary(kvp => converter(kvp.Key), kvp => kvp.Value);
        }

        static Dictionary<string, object> FromDictionary(object value, Func<string, string> converter)
        {
            var dictionary = value as IDictionary;

            // Every key must be a string or Cast throws. These keys are not capitalized first,
            // as in the generic path.
            return dictionary?.Keys.Cast<string>().ToDictionary(converter, k => dictionary[k]);
        }

        static Dictionary<string, object> FromObject(object values, Func<string, string> converter)
        {
            var dictionary = new Dictionary<string, object>();

            // Null input gives an empty dictionary rather than null, so callers can enumerate the
            // result without a check.
            if (values == null)
            {
                return dictionary;
            }

            // For an anonymous object new { FirstName = "A" } with ToLowercaseFirstLetter, this
            // yields the key "firstName" mapped to "A".
            var properties = TypeDescriptor.GetProperties(values);
            foreach (PropertyDescriptor property in properties)
            {
                var value = property.GetValue(values);
                // Add throws if two property names convert to the same key, for example Value and
                // value both lowered to "value".
                dictionary.Add(converter(property.Name), value);
            }

            return dictionary;
        }

        /// <summary>
        /// Returns a delegate that rewrites keys. The identity lambda covers NoConversion and any
        /// other value.
        /// </summary>
        static Func<string, string> DetermineConverter(PropertyNameConversionOption conversionOption)
        {
            switch (conversionOption)
            {
                case PropertyNameConversionOption.ToLowercaseFirstLetter:
                    return s => s.ToLowercaseFirstLetter();
                case PropertyNameConversionOption.ToUppercaseFirstLetter:
                    return s => s.Capitalize();
                default:
                    return s => s;
            }
        }
    }
}
