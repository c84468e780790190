/*
 * Serializes and deserializes objects with Json.NET, writing enums as camel-case strings and
 * converting dates to UTC by default.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using TordeRia.DependencyInjection;

namespace TordeRia.Json
{
    /* serializes .net object to json */
    [Binding(typeof(IJsonConverter), Behavior = BindingBehavior.Singleton)]
    public class JsonConverter : IJsonConverter
    {
        /// <summary>
        /// Building new settings on every call keeps the contract resolver or null handling set for
        /// one call from leaking into another call.
        /// </summary>
        private static JsonSerializerSettings CreateJsonSerializerSettings()
        {
            var jsonSerializerSettings = new JsonSerializerSettings();

            jsonSerializerSettings.Converters = new List<Newtonsoft.Json.JsonConverter>{new StringEnumConverter{CamelCaseText = true}};
            jsonSerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;

            return jsonSerializerSettings;
        }

        public string SerializeObject(object value)
        {
            return SerializeObject(value, false);
        }

        public string SerializeObject(object value, bool forceCamelCasing)
        {
            var settings = CreateJsonSerializerSettings();

            if (forceCamelCasing)
            {
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            }

            return JsonConvert.SerializeObject(value, settings);
        }

        /// <summary>
        /// Uses the caller's settings as given, so the enum and UTC defaults apply only if those
        /// settings already contain them.
        /// </summary>
        public string SerializeObject(object value, JsonSerializerSettings settings)
        {
            return JsonConvert.SerializeObject(value, settings);
        }

        #region IJsonConverter Members
        
        public T DeserializeObject<T>(string value)
        {
            return DeserializeObject<T>(value, false);
        }

        public T DeserializeObject<T>(string value, bool ignoreNullValues)
        {
            var settings = CreateJsonSerializerSettings();
            // With Ignore, a JSON null leaves the target property at its constructed value instead
            // of overwriting it with null.
            settings.NullValueHandling = ignoreNullValues ? NullValueHandling.Ignore : NullValueHandling.Include;

            return JsonConvert.DeserializeObject<T>(value, settings);
        }

        public object DeserializeObject(string value, System.Type type)
        {
            // Uses Json.NET's global defaults rather than CreateJsonSerializerSettings, so enums
            // and dates are not handled as in the generic overloads.
            return JsonConvert.DeserializeObject(value, type);
        }

        #endregion
    }
}
