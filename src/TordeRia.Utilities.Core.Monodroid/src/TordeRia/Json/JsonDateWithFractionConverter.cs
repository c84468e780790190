/*
 * Reads and writes dates as text with millisecond precision and a literal trailing Z.
 */
using Newtonsoft.Json.Converters;

namespace TordeRia.Json
{
    public class JsonDateWithFractionConverter : IsoDateTimeConverter
    {
        public JsonDateWithFractionConverter()
            : base()
        {
            DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fffZ";
        }
    }
}
