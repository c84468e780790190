/*
 * Contract for turning objects into JSON text and back, with options for camel-cased property
 * names and for skipping null values when reading.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    using System;

    public interface IJsonConverter
    {
        string SerializeObject(object value);

        string SerializeObject(object value, bool forceCamelCasing);

        T DeserializeObject<T>(string value);

        T DeserializeObject<T>(string value, bool ignoreNullValues);

        object DeserializeObject(string value, Type type);
    }
}
