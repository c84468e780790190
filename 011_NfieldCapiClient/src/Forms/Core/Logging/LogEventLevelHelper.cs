/*
 * Converts Serilog levels into the integer log levels declared below, where lower numbers are more
 * severe.
 */
using Serilog.Events;

namespace Nfield.Capi.Client.Forms.Core.Logging
{
    static class LogEventLevelHelper
    {
        /// <summary>
        /// Fatal becomes Severe (1) and Verbose becomes Trace (99). Warning, which has no case,
        /// falls to the default Normal (3), and Information maps to Message (4).
        /// </summary>
        public static int ToActionsLogLevel(this LogEventLevel eventLevel)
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

        public const int Severe = 1;
        public const int Error = 2;
        public const int Normal = 3;
        public const int Message = 4;
        public const int Information = 5;
        public const int Debug = 98;
        public const int Trace = 99;
    }
}
