/*
 * Base for Serilog sinks that share formatting and user-context enrichment. Emit records the
 * event's UnexpectedError property in a field, then hands the event to the subclass's
 * WriteToEnvironmentLog, which reads that field. The lock object comes from the caller, so sinks
 * given the same object serialize their writes against each other.
 */
namespace Nfield.Capi.Client.Maui.Core.Logging.Sinks
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Logging;

    using TordeRia;

    using Serilog.Core;
    using Serilog.Events;
    using Serilog.Formatting;

    public abstract class SinkBase : ILogEventSink
    {
        public const string UnexpectedErrorKey = "UnexpectedError";
        protected readonly object _syncRoot;

        /// <summary>
        /// Set by Emit before each WriteToEnvironmentLog call; when the property is absent, it is
        /// the default pair with a null Value.
        /// </summary>
        protected KeyValuePair<string, LogEventPropertyValue> _unexpectedError;
        private readonly ITextFormatter _textFormatter;
        protected readonly ICurrentUser CurrentUser;
        protected readonly ILoggingLevelProvider LoggingLevelProvider;

        protected SinkBase(
            ILoggingLevelProvider loggingLevelProvider,
            ICurrentUser currentUser,
            object syncRoot)
        {
            // A null lock object or dependency fails construction.
            Ensure.ArgumentNotNull(loggingLevelProvider, nameof(loggingLevelProvider));
            Ensure.ArgumentNotNull(syncRoot, nameof(syncRoot));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _syncRoot = syncRoot;
            _textFormatter = new CustomTextFormatter();
            CurrentUser = currentUser;
            LoggingLevelProvider = loggingLevelProvider;
        }

        public void Emit(LogEvent logEvent)
        {
            Ensure.ArgumentNotNull(logEvent, nameof(logEvent));

            // Property keys are unique, so Single cannot find two matches.
            _unexpectedError = logEvent.Properties.SingleOrDefault(p => p.Key == UnexpectedErrorKey);

            WriteToEnvironmentLog(logEvent);
        }

        protected abstract void WriteToEnvironmentLog(LogEvent logEvent);

        /// <summary>
        /// Adds each non-null user field as a property, then formats. The properties are added to
        /// the event itself, so they stay on it after this returns.
        /// </summary>
        protected string GetMessageWithCustomProperties(LogEvent logEvent)
        {
            Ensure.ArgumentNotNull(logEvent, nameof(logEvent));

            using (var writer = new StringWriter())
            {
                if (CurrentUser.DomainId != null)
                {
                    // AddOrUpdate replaces any existing property with the same name rather than
                    // failing.
                    logEvent.AddOrUpdateProperty(new LogEventProperty("DomainId", new ScalarValue(CurrentUser.DomainId)));
                }

                if (CurrentUser.InterviewerId != null)
                {
                    logEvent.AddOrUpdateProperty(
                        new LogEventProperty("InterviewerId", new ScalarValue(CurrentUser.InterviewerId)));
                }

                if (CurrentUser.SyncSessionId != null)
                {
                    logEvent.AddOrUpdateProperty(
                        new LogEventProperty("SyncSessionId", new ScalarValue(CurrentUser.SyncSessionId)));
                }

                if (CurrentUser.UserName != null)
                {
                    logEvent.AddOrUpdateProperty(new LogEventProperty("UserName", new ScalarValue(CurrentUser.UserName)));
                }

                if (CurrentUser.DomainName != null)
                {
                    logEvent.AddOrUpdateProperty(
                        new LogEventProperty("DomainName", new ScalarValue(CurrentUser.DomainName)));
                }

                _textFormatter.Format(logEvent, writer);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Formats the event as it is, without adding user fields.
        /// </summary>
        protected string GetMessage(LogEvent logEvent)
        {
            Ensure.ArgumentNotNull(logEvent, nameof(logEvent));

            using (var writer = new StringWriter())
            {
                _textFormatter.Format(logEvent, writer);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Accepts a null user and returns null in that case, as it also does when no sync session
        /// is set.
        /// </summary>
        protected static string GetSessionId(ICurrentUser currentUser)
        {
            return currentUser != null && currentUser.SyncSessionId != null ? currentUser.SyncSessionId : null;
        }
    }
}
