/*
 * Wraps Newtonsoft.Json conversion behind an interface; the overloads add camel casing, full
 * JsonSerializerSettings, ignoring null values on read, or a runtime Type as the target.
 */
using System;
using Newtonsoft.Json;

namespace TordeRia.Json
{
    public interface IJsonConverter
    {
        string SerializeObject(object value);

        string SerializeObject(
            object value,
            bool forceCamelCasing);

        string SerializeObject(
            object value,
            JsonSerializerSettings settings);

        T DeserializeObject<T>(string value);

        T DeserializeObject<T>(
            string value,
            bool ignoreNullValues);

        object DeserializeObject(
            string value,
            Type type);
    }
}
