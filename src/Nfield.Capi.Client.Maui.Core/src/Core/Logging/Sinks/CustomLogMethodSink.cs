/*
 * Sends Serilog events to platform log functions supplied by IEnvironmentFuncs, picking the
 * function by event level. Each line is tagged with the managed thread id and the current user's
 * sync session.
 */
using System;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Serilog.Events;
using System.Threading;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Maui.Core.Logging.Sinks
{
    [System.Security.SecurityCritical]
    public sealed class CustomLogMethodSink : SinkBase
    {
        private readonly IEnvironmentFuncs _environmentFuncs;

        public CustomLogMethodSink(ILoggingLevelProvider loggingLevelProvider,
            ICurrentUser currentUser, IEnvironmentFuncs environmentFuncs, object syncRoot)
            : base(loggingLevelProvider, currentUser, syncRoot)
        {
            _environmentFuncs = environmentFuncs;
        }

        #region SinkBase Overrides

        protected override void WriteToEnvironmentLog(LogEvent logEvent)
        {
            // Drops null events and events below the provider's current minimum. This check runs
            // before the lock is taken.
            if (logEvent == null || logEvent.Level < LoggingLevelProvider.MinimumLoggingLevel)
            {
                return;
            }

            lock (_syncRoot)
            {
                // Only Error and Fatal events carry their custom properties in the text.
                var message = logEvent.Level == LogEventLevel.Error || logEvent.Level == LogEventLevel.Fatal
                    ? GetMessageWithCustomProperties(logEvent)
                    : GetMessage(logEvent);
                var tag = GetAdbTag(CurrentUser);

                // Any level value not listed, such as an out-of-range cast, falls back to the same
                // method as Fatal.
                Func<string, string, int> logMethod = logEvent.Level switch
                {
                    LogEventLevel.Error => _environmentFuncs.LogMethodError,
                    LogEventLevel.Verbose => _environmentFuncs.LogMethodVerbose,
                    LogEventLevel.Debug => _environmentFuncs.LogMethodDebug,
                    LogEventLevel.Information => _environmentFuncs.LogMethodInfo,
                    LogEventLevel.Warning => _environmentFuncs.LogMethodWarn,
                    LogEventLevel.Fatal => _environmentFuncs.LogMethodWtf,
                    _ => _environmentFuncs.LogMethodWtf
                };

                WriteToLog(logMethod, tag, message, logEvent.Exception);
            }
        }

        #endregion

        /// <summary>
        /// The int returned by each log function is ignored. An exception adds two more calls with
        /// the same tag and level, first its message and then its stack trace, with placeholders
        /// when either is null.
        /// </summary>
        private static void WriteToLog(Func<string, string, int> logMethod, string tag, string message, Exception exception)
        {
            logMethod(tag, message);
            if (exception != null)
            {
                logMethod(tag, exception.Message ?? "No message");
                logMethod(tag, exception.StackTrace ?? "No stack trace");
            }
        }

        /// <summary>
        /// Example: thread 7 with session "abc" gives "7-abc". With no session, the tag is an empty
        /// string.
        /// </summary>
        private static string GetAdbTag(ICurrentUser currentUser)
        {
            return currentUser.SyncSessionId != null ? FormattableString.Invariant($"{Thread.CurrentThread.ManagedThreadId}-{currentUser.SyncSessionId}") : string.Empty;
        }
    }
}
