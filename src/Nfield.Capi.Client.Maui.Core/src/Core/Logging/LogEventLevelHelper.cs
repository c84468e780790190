/*
 * Translates Serilog event levels into a numeric log-level scale on which a lower number means a
 * more severe level.
 */
namespace Nfield.Capi.Client.Maui.Core.Logging;

using Serilog.Events;

internal static class LogEventLevelHelper
{
    public const int Severe = 1;
    public const int Error = 2;
    public const int Normal = 3;
    public const int Message = 4;
    public const int Information = 5;
    public const int Debug = 98;
    public const int Trace = 99;

    /// <summary>
    /// Information maps to Message (4), not Information (5), and Warning or any unlisted level
    /// falls through to Normal (3).
    /// </summary>
    public static int ToActionsLogLevel(LogEventLevel eventLevel)
    {
        switch (eventLevel)
        {
            case LogEventLevel.Debug:
                return Debug;

            case LogEventLevel.Error:
                return Error;

            case LogEventLevel.Fatal:
                return Severe;

            case LogEventLevel.Information:
                return Message;

            case LogEventLevel.Verbose:
                return Trace;

            default:
                return Normal;
        }
    }
}
