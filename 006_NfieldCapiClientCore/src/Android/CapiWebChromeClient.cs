/*
 * Routes the web view's JavaScript console output into Serilog and hands JavaScript prompts to a
 * command processor. LogEntry parses each console message: text shaped like "(n) message" gets a
 * log level derived from n and loses the prefix, while any other text is logged whole at
 * Information. Prompts are not answered here; the processor resolved at call time receives the
 * message, the default value and a wrapped result object, and decides the return value.
 */
namespace Nfield.Capi.Client.Core.Android
{
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using global::Android.Webkit;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using Serilog;
    using Serilog.Events;

    [Binding(typeof(WebChromeClient))]
    internal class CapiWebChromeClient : WebChromeClient
    {
        /// <summary>
        /// Captures a one- or two-digit level in parentheses, then a space and the rest of the
        /// text; Singleline lets the message part span line breaks.
        /// </summary>
        private static readonly Regex MessageRegex = new Regex(@"^\((?<level>\d{1,2})\) (?<message>.*)", RegexOptions.Compiled | RegexOptions.Singleline);
        private readonly ILogger _log;

        public CapiWebChromeClient(ILogger log)
        {
            _log = log.ForContext(GetType());
        }

        public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
        {
            Ensure.ArgumentNotNull(consoleMessage, "consoleMessage");
            var entry = LogEntry.Parse(consoleMessage.Message());

            _log.Write(entry.Level, "{0}", entry.Message);
            // Returning true marks the console message as handled by this client.
            return true;
        }

        public override bool OnJsPrompt(
            global::Android.Webkit.WebView view,
            string url,
            string message,
            string defaultValue,
            JsPromptResult result)
        {
            // Resolved on every prompt rather than injected, so the processor comes from whatever
            // resolver is current at that moment.
            var onJsPromptCommandProcessor = TordeRia.DependencyInjection.DependencyResolverProvider.Current.Resolve<OnJsPromptCommandProcessor>();

            return onJsPromptCommandProcessor.OnJsPrompt(message, defaultValue, new JsPromptResultWrapper(result));
        }

        private class LogEntry
        {
            private LogEntry(LogEventLevel level, string message)
            {
                Level = level;
                Message = message;
            }

            [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Nfield.Capi.Client.Core.Android.CapiWebChromeClient+LogEntry.#ctor(Serilog.Events.LogEventLevel,System.String)")]
            public static LogEntry Parse(string rawLogMessage)
            {
                if (rawLogMessage == null)
                {
                    return new LogEntry(LogEventLevel.Information, "Received log message with no content.");
                }

                var match = MessageRegex.Match(rawLogMessage);

                if (match.Success)
                {
                    var numeric = int.Parse(match.Groups["level"].Value, CultureInfo.InvariantCulture);

                    var eventLevel = LogEventLevel.Verbose;

                    // Numbers 1 to 5 map inversely onto Serilog levels: "(1) x" becomes Fatal
                    // (6-1=5) and "(5) x" becomes Debug (6-5=1); larger numbers stay Verbose.
                    if (numeric <= 5)
                    {
                        eventLevel = (LogEventLevel)(6 - numeric);
                    }

                    return new LogEntry(eventLevel, match.Groups["message"].Value);
                }

                // Without a matching prefix, the whole raw text is logged at Information.
                return new LogEntry(LogEventLevel.Information, rawLogMessage);
            }

            public LogEventLevel Level { get; }

            public string Message { get; }
        }
    }
}
