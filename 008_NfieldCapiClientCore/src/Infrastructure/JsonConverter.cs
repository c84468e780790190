/*
 * Implements the JSON contract on Newtonsoft Json.NET and is bound as a singleton for it. The
 * one-argument overloads pass the option off, so serializing keeps the default property names and
 * deserializing writes nulls in unless asked otherwise. Each call builds fresh settings, so no
 * state is shared between callers.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    using System;
    using Newtonsoft.Json;
    using TordeRia.DependencyInjection;
    using Nfield.Capi.Client.Core.Infrastructure;

    [Binding(typeof(IJsonConverter), Behavior = BindingBehavior.Singleton)]
    public class JsonConverter : IJsonConverter
    {
        public string SerializeObject(object value)
        {
            return this.SerializeObject(value, false);
        }

        public string SerializeObject(object value, bool forceCamelCasing)
        {
            var jsonSettings = new JsonSerializerSettings();
            if (forceCamelCasing)
            {
                jsonSettings.ContractResolver =
                    new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
            }

            return JsonConvert.SerializeObject(value, jsonSettings);
        }

        public T DeserializeObject<T>(string value)
        {
            return this.DeserializeObject<T>(value, ignoreNullValues: false);
        }

        public T DeserializeObject<T>(string value, bool ignoreNullValues)
        {
            // With Ignore, a JSON null leaves the target member untouched, so it keeps its
            // constructor or initializer value; Include assigns the null.
            return JsonConvert.DeserializeObject<T>(value,
                new JsonSerializerSettings
                {
                    NullValueHandling =
                        ignoreNullValues ? NullValueHandling.Ignore : NullValueHandling.Include
                });
        }

        public object DeserializeObject(string value, Type type)
        {
            return JsonConvert.DeserializeObject(value, type);
        }
    }
}
