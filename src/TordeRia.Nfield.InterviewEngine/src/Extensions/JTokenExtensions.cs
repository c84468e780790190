/*
 * Reads a keyed child of a JToken as T, falling back to a default when the key is absent.
 */
using Newtonsoft.Json.Linq;

namespace TordeRia.Nfield.InterviewEngine.Extensions
{
    internal static class JTokenExtensions
    {
        public static T ValueOrDefault<T>(this JToken token, object key, T defaultValue)
        {
            var result = token[key];
            if (result != null)
            {
                return result.Value<T>();
            }
            return defaultValue;
        }
        public static T ValueOrDefault<T>(this JToken token, object key)
        {
            // The default is default(T), so a missing quota target reads as 0.
            return ValueOrDefault(token, key, default(T));
        }
    }
}
