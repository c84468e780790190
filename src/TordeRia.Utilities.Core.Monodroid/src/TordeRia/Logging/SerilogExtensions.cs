/*
 * Extension methods that attach context properties to Serilog loggers, including every public
 * property of an object as a string.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Serilog;

namespace TordeRia.Logging
{
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Serilog")]
    public static class SerilogExtensions
    {
        public static ILogger ForContext(this ILogger logger, string source)
        {
            // A null logger gives null rather than throwing; the source becomes the SourceContext
            // property.
            return logger?.ForContext("SourceContext", source);
        }

        public static ILogger WithCustomObjectProperties(this ILogger logger, object value)
        {
            Ensure.ArgumentNotNull(logger, "logger");

            // A null value gives an empty dictionary, so the logger comes back unchanged.
            var dictionary = value.DumpToDictionary() ?? new Dictionary<string, string>();
            return WithCustomProperties(logger, dictionary);
        }

        public static ILogger WithCustomProperties(this ILogger logger, IDictionary<string,string> properties)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(properties, "properties");

            // Each pair wraps the logger returned for the previous pair, so the result carries
            // every property.
            return properties.Aggregate(logger, (current, keyValuePair) => current.ForContext(keyValuePair.Key, keyValuePair.Value));
        }

        public static ILogger WithCustomProperty(this ILogger logger, string name, object value)
        {
            Ensure.ArgumentNotNull(logger, "logger");

            // Unlike WithCustomObjectProperties, the value is passed as is rather than converted
            // to a string first.
            return logger.ForContext(name, value);
        }

        /// <summary>
        /// An error that the unexpected-errors log file keeps: it is marked with the property
        /// UnexpectedError = True, which that sink looks for.
        /// </summary>
        public static void UnexpectedError(this ILogger logger, string message)
        {
            logger.ForContext("UnexpectedError", true).Error(message);
        }
    }
}
