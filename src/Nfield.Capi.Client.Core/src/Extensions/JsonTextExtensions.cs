using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Extensions
{
    /// <summary>
    /// JSON objects kept as text in the domain database.
    /// </summary>
    public static class JsonTextExtensions
    {
        /// <summary>
        /// Null for a null or empty text.
        /// </summary>
        public static JObject AsNullableJObject(this string json)
        {
            return string.IsNullOrEmpty(json) ? null : JObject.Parse(json);
        }

        public static string AsString(this JObject json)
        {
            return json?.ToString(Formatting.None);
        }
    }
}
