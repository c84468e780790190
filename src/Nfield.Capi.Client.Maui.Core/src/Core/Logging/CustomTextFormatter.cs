/*
 * Serilog formatter that writes the rendered message text and then, when the event has properties,
 * a one-line JSON-like object of them, such as `Done {"Count":"3"}`. Each property value is
 * converted with ToString and then quoted, so every value appears as a JSON string.
 */
namespace Nfield.Capi.Client.Maui.Core.Logging;

using Serilog;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Json;
using System.Collections.Generic;
using System.IO;

internal sealed class CustomTextFormatter : ITextFormatter
{
    /// <summary>
    /// Basic Format with alowing no curly braces in the message
    /// </summary>
    /// <param name="logEvent"></param>
    /// <param name="output"></param>
    public void Format(LogEvent logEvent, TextWriter output)
    {
        TordeRia.Ensure.ArgumentNotNull(logEvent, nameof(logEvent));
        TordeRia.Ensure.ArgumentNotNull(output, nameof(output));

        // Rendering with a null format provider fills the message template with property values,
        // and no trailing newline is written.
        var message = logEvent.RenderMessage(null);

        output.Write(message);

        if (logEvent.Properties.Count != 0)
        {
            WriteProperties(logEvent.Properties, output);
        }
    }

    static void WriteProperties(IReadOnlyDictionary<string, LogEventPropertyValue> properties, TextWriter output)
    {
        output.Write(" {");

        // The delimiter is empty before the first pair and a comma for each later pair, so no
        // leading comma is written.
        var precedingDelimiter = "";
        foreach (var property in properties)
        {
            output.Write(precedingDelimiter);
            output.Write("\"");
            output.Write(property.Key);
            output.Write("\":");
            JsonValueFormatter.WriteQuotedJsonString(property.Value.ToString(), output);
            precedingDelimiter = ",";
        }

        output.Write("}");
    }
}
