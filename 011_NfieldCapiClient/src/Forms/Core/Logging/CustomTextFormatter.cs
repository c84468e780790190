/*
 * Serilog text formatter that writes the rendered log message and then, if the event has
 * properties, appends them as a JSON-style object whose values are all quoted strings.
 */
using Serilog.Formatting;
using System.Collections.Generic;
using System.IO;
using Serilog.Events;
using Serilog.Formatting.Json;
using TordeRia;
using TordeRia.Nfield;
using TordeRia.Utilities.Logging;

namespace Nfield.Capi.Client.Forms.Core.Logging
{
    sealed class CustomTextFormatter : ITextFormatter
    {
        /// <inheritdoc/>
        public void Format(LogEvent logEvent, TextWriter output)
        {
            Ensure.ArgumentNotNull(logEvent, nameof(logEvent));
            Ensure.ArgumentNotNull(output, nameof(output));

            var renderedMessage = logEvent.RenderMessage();
            output.Write(renderedMessage);
            if (logEvent.Properties.Count != 0)
                WriteProperties(logEvent.Properties, output);
        }

        private static void WriteProperties(IReadOnlyDictionary<string, LogEventPropertyValue> properties,
            TextWriter output)
        {
            // Output looks like `message {"A":"1","B":"2"}`. Keys are written as they are, and
            // only values pass through JSON escaping.
            output.Write(" {");

            // The separator starts empty so that no comma appears before the first pair.
            string delim = "";
            foreach (var prop in properties)
            {
                output.Write(delim);
                output.Write("\"");
                output.Write(prop.Key);
                output.Write("\":");
                // The value's own ToString text is quoted, so numbers also come out as strings,
                // such as "1".
                JsonValueFormatter.WriteQuotedJsonString(prop.Value.ToString(), output);
                delim = ",";
            }

            output.Write("}");
        }
    }
}
