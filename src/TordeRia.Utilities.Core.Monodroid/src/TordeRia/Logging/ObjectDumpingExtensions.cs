/*
 * Produces loggable views of arbitrary objects: a depth-limited JSON string, or a dictionary of
 * property names to string values. For the JSON form, a writer counts how deeply objects are
 * nested and the contract resolver checks that count before writing each property, so the writer
 * and the resolver must share one serialization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TordeRia.Logging
{
    public static class ObjectDumpingExtensions
    {
        private const int MaxDepth = 10;

        public static string DumpToJsonString(this object value)
        {
            using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (var jsonWriter = new CustomJsonTextWriter(stringWriter))
                {
                    // The lambda reads the depth at the moment each property is written, so
                    // objects nested deeper than ten levels are written with no properties.
                    // Example: the object at the eleventh level sees depth 11, fails the check and
                    // comes out as {}.
                    var resolver = new CustomContractResolver(() => jsonWriter.CurrentDepth <= MaxDepth);
                    var serializer = new JsonSerializer
                    {
                        ContractResolver = resolver,
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                    };
                    serializer.Serialize(jsonWriter, value);
                }

                return stringWriter.ToString();
            }
        }

        public static IDictionary<string, string> DumpToDictionary(this object value)
        {
            // A string dictionary is returned as the same instance, not copied.
            var dictionary = value as IDictionary<string, string>;
            if (dictionary != null)
            {
                return dictionary;
            }

            var valueAsObj = value;
            // Null yields null; SerilogExtensions substitutes an empty dictionary in that case.
            if (valueAsObj == null) return null;

            return valueAsObj.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .ToDictionary(pi => pi.Name,
                              pi => PropertyValueAsString(value, pi));
        }

        private static string PropertyValueAsString(object obj, PropertyInfo pi)
        {
            var val = pi.GetValue(obj);

            var propertyType = pi.PropertyType;
            if (propertyType == typeof(string))
            {
                return (string)val;
            }
            // Value types use ToString; a null here can only come from a Nullable property that
            // has no value.
            if (propertyType.IsValueType || propertyType.IsPrimitive)
            {
                return val == null ? null : val.ToString();
            }

            if (typeof(Stream).IsAssignableFrom(propertyType))
            {
                return "<Stream>";
            }

#pragma warning disable 612,618
            // Anything else, including collections and nested objects, becomes JSON with
            // Json.NET's default settings.
            return JsonConvert.SerializeObject(val);
#pragma warning restore 612,618
        }

        private class CustomJsonTextWriter : JsonTextWriter
        {
            public int CurrentDepth { get; private set; }

            public CustomJsonTextWriter(TextWriter textWriter)
                : base(textWriter)
            {
            }

            /// <summary>
            /// Only objects change the depth; arrays are written without being counted.
            /// </summary>
            public override void WriteStartObject()
            {
                ++CurrentDepth;
                base.WriteStartObject();
            }

            public override void WriteEndObject()
            {
                --CurrentDepth;
                base.WriteEndObject();
            }
        }

        private class CustomContractResolver : DefaultContractResolver
        {
            private readonly Func<bool> _includeProperty;

            public CustomContractResolver(Func<bool> includeProperty)
            {
                _includeProperty = includeProperty;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);

                var ssh = property.ShouldSerialize;
                // Keeps any existing ShouldSerialize condition and puts the depth check in front
                // of it.
                property.ShouldSerialize = obj => _includeProperty() && (ssh == null || ssh(obj));

                if (typeof(Stream).IsAssignableFrom(property.PropertyType))
                {
                    // Stream properties are never written, so serialization never reads their
                    // contents.
                    property.Ignored = true;
                }

                return property;
            }
        }
    }
}
