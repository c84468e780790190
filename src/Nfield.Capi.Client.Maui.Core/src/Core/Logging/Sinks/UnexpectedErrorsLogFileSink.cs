/*
 * Writes error events flagged as unexpected to an encrypted log file, tagged with the sync session
 * id. An event passes only if it meets the configured minimum level, is exactly Error level and
 * carries an UnexpectedError property whose text is True. The written message includes the user
 * context and, when present, the exception's stack trace.
 */
namespace Nfield.Capi.Client.Maui.Core.Logging.Sinks
{
    using System;
    using System.Security;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Logging;

    using Serilog.Events;

    [SecurityCritical]
    public sealed class UnexpectedErrorsLogFileSink : SinkBase
    {
        private readonly IEncryptedFileLogger _encryptedUnexpectedErrorsLogger;

        public UnexpectedErrorsLogFileSink(ILoggingLevelProvider loggingLevelProvider,
            ICurrentUser currentUser,
            IEncryptedFileLogger unexpectedErrorsLogFile,
            object syncRoot)
            : base(loggingLevelProvider, currentUser, syncRoot)
        {
            _encryptedUnexpectedErrorsLogger = unexpectedErrorsLogFile;
        }

        protected override void WriteToEnvironmentLog(LogEvent logEvent)
        {
            // Example: with a minimum of Warning, Information is dropped here, while Fatal passes
            // this check but fails the Error test below.
            if (logEvent == null || logEvent.Level < LoggingLevelProvider.MinimumLoggingLevel)
            {
                return;
            }

            // Held for the whole write so sinks sharing this lock do not interleave.
            lock (_syncRoot)
            {
                var logLevel = LogEventLevelHelper.ToActionsLogLevel(logEvent.Level);
                if (logEvent.Level == LogEventLevel.Error)
                {
                    // A boolean true property renders as True; an absent property gives null and
                    // is skipped.
                    if (_unexpectedError.Value?.ToString() == bool.TrueString)
                    {
                        var message = GetMessageWithCustomProperties(logEvent);

                        if (logEvent.Exception != null)
                        {
                            message = $"{message} StackTrace: {logEvent.Exception.StackTrace}";
                        }

                        _encryptedUnexpectedErrorsLogger.WriteLine(GetSessionId(CurrentUser), logLevel, message);
                    }
                }
            }
        }
    }
}
