/*
 * Three sync modes, serialized by Json.NET as their names, not numbers.
 */
namespace TordeRia.Nfield
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SyncType
    {
        Full,
        Partial,
        Auto
    }
}
