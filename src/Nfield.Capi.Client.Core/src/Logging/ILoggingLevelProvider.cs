/*
 * Holds the Serilog minimum level, which can be read and set at runtime.
 */
using Serilog.Events;

namespace Nfield.Capi.Client.Core.Logging
{
    public interface ILoggingLevelProvider
    {
        LogEventLevel MinimumLoggingLevel { get; set; }
    }
}
