/*
 * Writes Serilog events to an encrypted log file, one WriteLine call per event, tagged with a
 * session id derived from the current user.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Logging;
using Serilog.Events;
using System;

namespace Nfield.Capi.Client.Maui.Core.Logging.Sinks
{
    [System.Security.SecurityCritical]
    public sealed class EncryptedFileSink : SinkBase
    {
        private readonly IEncryptedFileLogger _encryptedFileLogger;

        public EncryptedFileSink(ILoggingLevelProvider loggingLevelProvider,
            ICurrentUser currentUser, IEncryptedFileLogger encryptedFileLogger, object syncRoot)
            : base(loggingLevelProvider, currentUser, syncRoot)
        {
            _encryptedFileLogger = encryptedFileLogger;
        }

        #region SinkBase Overrides

        protected override void WriteToEnvironmentLog(LogEvent logEvent)
        {
            // Same filtering as the other sink: null events and levels below MinimumLoggingLevel
            // are skipped before the lock is taken.
            if (logEvent == null || logEvent.Level < LoggingLevelProvider.MinimumLoggingLevel)
            {
                return;
            }

            lock (_syncRoot)
            {
                // LogEventLevelHelper converts the Serilog level into the level type the file
                // logger expects.
                var logEventLevel = LogEventLevelHelper.ToActionsLogLevel(logEvent.Level);
                var message = logEvent.Level == LogEventLevel.Error || logEvent.Level == LogEventLevel.Fatal
                    ? GetMessageWithCustomProperties(logEvent)
                    : GetMessage(logEvent);
                // Only the stack trace is appended, on the same line, not the exception message; a
                // null stack trace leaves the text ending in "StackTrace: ".
                if (logEvent.Exception != null)
                {
                    message = $"{message} StackTrace: {logEvent.Exception.StackTrace}";
                }
                _encryptedFileLogger.WriteLine(GetSessionId(CurrentUser), logEventLevel, message);
            }
        }
        #endregion
    }
}
