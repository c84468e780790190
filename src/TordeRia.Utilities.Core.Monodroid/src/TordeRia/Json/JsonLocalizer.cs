using Newtonsoft.Json.Linq;

namespace TordeRia.Json
{
    public static class JsonLocalizer
    {
        /// <summary>
        /// Looks a dotted key ("messages.sign-in.wrong-credentials") up in nested translation
        /// objects; null when some part is missing or the value found is not text.
        /// </summary>
        public static string GetJsonText(JToken translations, string key)
        {
            Ensure.ArgumentNotNull(translations, "translations");
            Ensure.ArgumentNotNullOrEmptyString(key, "key");

            JToken current = translations;
            foreach (var part in key.Split('.'))
            {
                var container = current as JObject;
                if (container == null || !container.TryGetValue(part, out current))
                {
                    return null;
                }
            }

            return current.Type == JTokenType.String ? current.Value<string>() : null;
        }
    }
}
