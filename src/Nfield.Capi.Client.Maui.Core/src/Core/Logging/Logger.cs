/*
 * Builds one process-wide Serilog pipeline and sends each event to three sinks: platform log
 * functions, an encrypted main log file and a separate encrypted unexpected-errors file. The class
 * exposes Serilog's ILogger by forwarding its members to that inner pipeline. The instance is
 * created lazily from the dependency resolver, which must already be set up. Every sink gets this
 * object as its level provider and the same lock object. ChangeLogDirectory and the recycle
 * methods take that lock while they switch files. Templates passed with property values have their
 * line breaks flattened before they are forwarded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Maui.Core.Logging.Sinks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Nfield.Capi.Client.Maui.Core.Logging
{
    /// <summary>
    /// A thin wrapper that also serves as the level provider and log recycler; the routing of
    /// events is done by the inner _logger built in the constructor.
    /// </summary>
    public class Logger : DisposableObject, ILoggingLevelProvider, ILogRecycler, ILogger
    {
        /// <summary>
        /// Cached singleton. It stays null until Instance is read while a resolver exists, or until
        /// the setter assigns a value.
        /// </summary>
        private static Logger _instance;
        private readonly string _logFolder;
        /// <summary>
        /// Main log, first rooted at _logFolder; ChangeLogDirectory can later point it at a
        /// per-domain subfolder.
        /// </summary>
        private readonly LogFile _logFile;
        private readonly LogFile _unexpectedErrorsLogFile;
        private readonly string _unexpectedErrorsLogFolder;
        /// <summary>
        /// The Serilog pipeline that owns the three sinks; the ILogger members below forward to it.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Shared with the sinks and taken by ChangeLogDirectory and both recycle methods. Monitor
        /// locks are reentrant, so logging from inside those locked blocks does not deadlock on the
        /// same thread when a sink takes the lock again.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly IDeviceInformation _deviceInformation;

        /// <summary>
        /// While no dependency resolver exists this returns null and caches nothing, so callers
        /// must check for null, and a later read tries construction again.
        /// </summary>
        public static Logger Instance
        {
            get
            {
                if (_instance == null)
                {
                    if (DependencyResolverProvider.Current == null)
                    {
                        return null;
                    }

                    _instance = new Logger();
                }

                return _instance;
            }

            // Replaces or clears the cached instance; after null is assigned, the next read builds
            // a fresh Logger if a resolver is available.
            set => _instance = value;
        }

        /// <summary>
        /// The sinks read this for each event and drop events below it. It defaults to Verbose, the
        /// enum's zero value, but the pipeline minimum is Debug, so Verbose events are filtered out
        /// before they reach any sink.
        /// </summary>
        public LogEventLevel MinimumLoggingLevel { get; set; }

        /// <summary>
        /// Assumes DependencyResolverProvider.Current is non-null; Instance checks this before
        /// calling here.
        /// </summary>
        private Logger()
        {
            var environmentInfo = DependencyResolverProvider.Current.Resolve<IEnvironmentInfo>();
            _deviceInformation = DependencyResolverProvider.Current.Resolve<IDeviceInformation>();

            var appCenterEventTracker = DependencyResolverProvider.Current.Resolve<IAppCenterEventTraker>();
            var exceptionFilter = DependencyResolverProvider.Current.Resolve<IExceptionFilter>();

            var environmentFuncs = DependencyResolverProvider.Current.Resolve<IEnvironmentFuncs>();

            var currentUser = DependencyResolverProvider.Current.Resolve<ICurrentUser>();

            // The unexpected-errors folder sits beside "logs" under external storage; unlike that
            // folder, it is not created here.
            _unexpectedErrorsLogFolder = Path.Combine(environmentInfo?.ExternalStoragePath, "unexpected-errors-log");
            _unexpectedErrorsLogFile = new LogFile(_unexpectedErrorsLogFolder, false);

            // GetPathToLogFolder creates "logs" if it is missing, so the Directory.GetFiles scan
            // in TryCloseOlderLogFiles has a folder to enumerate.
            _logFolder = GetPathToLogFolder(environmentInfo, "logs");
            _logFile = new LogFile(_logFolder, true);


            // Each sink receives this instance as ILoggingLevelProvider, so changes to
            // MinimumLoggingLevel affect later events without rebuilding the pipeline.
            var unexpectedErrorsLogFileSink = new UnexpectedErrorsLogFileSink(
                this,
                currentUser,
                new EncryptedFileLogger(_unexpectedErrorsLogFile, false),
                _syncRoot);

            // The flag passed to EncryptedFileLogger is true here and false for the
            // unexpected-errors writer above, matching the flag given to each LogFile.
            var encryptedFileSink = new EncryptedFileSink(
                this,
                currentUser,
                new EncryptedFileLogger(_logFile, true),
                _syncRoot);

            // Writes through the platform log functions from IEnvironmentFuncs rather than to a
            // file.
            var customLogMethodSink = new CustomLogMethodSink(
                this,
                currentUser,
                environmentFuncs,
                _syncRoot);

            // The pipeline minimum is Debug; the finer filtering against MinimumLoggingLevel
            // happens inside each sink. Every event emitted here goes to all three sinks.
            _logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.Sink(customLogMethodSink)
                .WriteTo.Sink(unexpectedErrorsLogFileSink)
                .WriteTo.Sink(encryptedFileSink)
                .CreateLogger();

            // These calls must come after _logger is built, because both of them log through it.
            // Older *.log files are closed first, and the client information is written
            // afterwards.
            TryCloseOlderLogFiles();
            LogClientInfo();
        }

        [System.Security.SecurityCritical]
        public void ChangeLogDirectory(string domainId, bool moveFiles)
        {
            // Points both logs at per-domain subfolders, or back at their base folders when
            // domainId is null or empty. For example, with base ".../logs" and domainId "d1", the
            // main log goes to ".../logs/d1". The folders are created before the lock is taken;
            // only the LogFile switches run under it.
            var newLogFolderPath = _logFolder;
            var newUnexpectedErrorsLogFolderPath = _unexpectedErrorsLogFolder;
            if (!string.IsNullOrEmpty(domainId))
            {
                newLogFolderPath = Path.Combine(newLogFolderPath, domainId);
                if (!Directory.Exists(newLogFolderPath))
                {
                    Directory.CreateDirectory(newLogFolderPath);
                }

                // Uses the same domainId under the unexpected-errors base, for example
                // ".../unexpected-errors-log/d1".
                newUnexpectedErrorsLogFolderPath = Path.Combine(_unexpectedErrorsLogFolder, domainId);
                if (!Directory.Exists(newUnexpectedErrorsLogFolderPath))
                {
                    Directory.CreateDirectory(newUnexpectedErrorsLogFolderPath);
                }
            }

            // Serializes with the sinks' writes, which lock the same object.
            lock (_syncRoot)
            {
                try
                {
                    _logFile.ChangeLogDirectory(newLogFolderPath, moveFiles, true, false);
                }
                catch (Exception ex)
                {
                    // If the first switch throws, it is retried once with its last flag set to
                    // true; an exception from the retry propagates to the caller. The original
                    // error is logged only after the retry has succeeded.
                    _logFile.ChangeLogDirectory(newLogFolderPath, moveFiles, true, true);
                    Error(ex.Message);
                }

                try
                {
                    // The first attempt for this file passes false for the third flag, while the
                    // main log passed true. The retry passes true for both flags, and the failure
                    // is reported through the inner logger's UnexpectedError with the message as a
                    // custom property.
                    _unexpectedErrorsLogFile.ChangeLogDirectory(newUnexpectedErrorsLogFolderPath, moveFiles, false, false);
                }
                catch (Exception ex)
                {
                    _unexpectedErrorsLogFile.ChangeLogDirectory(newUnexpectedErrorsLogFolderPath, moveFiles, true, true);
                    _logger.WithCustomProperty("errorMessage", ex.Message)
                        .UnexpectedError("Changing Log Directory. New log file was created.");
                }
            }
        }

        [System.Security.SecurityCritical]
        public void Recycle()
        {
            // Recycles the main log under the lock. If the first attempt throws, it retries once
            // with the last flag set; an exception from the retry escapes.
            lock (_syncRoot)
            {
                try
                {
                    _logFile.Recycle(true, false);
                }
                catch (Exception ex)
                {
                    _logFile.Recycle(true, true);
                    Error(ex.Message);
                }
            }

            // Runs after the lock is released and writes the device details again after every
            // recycle.
            LogClientInfo();
        }

        [System.Security.SecurityCritical]
        public void RecycleUnexpectedErrors()
        {
            // Follows the same retry pattern as Recycle, but the first attempt passes false for
            // the first flag, the failure is logged through UnexpectedError, and no client
            // information is written.
            lock (_syncRoot)
            {
                try
                {
                    _unexpectedErrorsLogFile.Recycle(false, false);
                }
                catch (Exception ex)
                {
                    _unexpectedErrorsLogFile.Recycle(true, true);
                    _logger.WithCustomProperty("errorMessage", ex.Message)
                        .UnexpectedError("Recycling UnexpectedErrors log file. New log file was created.");
                }
            }
        }


        #region Serilog.ILogger implementation

        /// <summary>
        /// Forwarders: overloads that take property values pass the template through SanitizeString
        /// first. The template-only overloads, Write(LogEvent), IsEnabled, ForContext and
        /// BindProperty pass their arguments unchanged.
        /// </summary>
        [System.Security.SecurityCritical]
        public ILogger ForContext(ILogEventEnricher enricher) => _logger.ForContext(enricher);

        [System.Security.SecurityCritical]
        public ILogger ForContext(IEnumerable<ILogEventEnricher> enrichers) => _logger.ForContext(enrichers);

        [System.Security.SecurityCritical]
        public ILogger ForContext(string propertyName, object value, bool destructureObjects = false) =>
            _logger.ForContext(propertyName, value, destructureObjects);

        [System.Security.SecurityCritical]
        public ILogger ForContext<TSource>() => _logger.ForContext<TSource>();

        [System.Security.SecurityCritical]
        public ILogger ForContext(Type source) => _logger.ForContext(source);

        [System.Security.SecurityCritical]
        public void Write(LogEvent logEvent) => _logger.Write(logEvent);

        /// <summary>
        /// Template-only, so any line breaks in messageTemplate reach the sinks as they are.
        /// </summary>
        [System.Security.SecurityCritical]
        public void Write(LogEventLevel level, string messageTemplate) => _logger.Write(level, messageTemplate);

        [System.Security.SecurityCritical]
        public void Write<T>(LogEventLevel level, string messageTemplate, T propertyValue) =>
            _logger.Write(level, SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Write<T0, T1>(LogEventLevel level, string messageTemplate, T0 propertyValue0,
            T1 propertyValue1) =>
            _logger.Write(level, SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Write<T0, T1, T2>(LogEventLevel level, string messageTemplate, T0 propertyValue0, T1 propertyValue1,
            T2 propertyValue2) =>
            _logger.Write(level, SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Write(LogEventLevel level, string messageTemplate, params object[] propertyValues) =>
            _logger.Write(level, SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public void Write(LogEventLevel level, Exception exception, string messageTemplate) =>
            _logger.Write(level, exception, messageTemplate);

        [System.Security.SecurityCritical]
        public void Write<T>(LogEventLevel level, Exception exception, string messageTemplate, T propertyValue) =>
            _logger.Write(level, exception, SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Write<T0, T1>(LogEventLevel level, Exception exception, string messageTemplate, T0 propertyValue0,
            T1 propertyValue1) =>
            _logger.Write(level, exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Write<T0, T1, T2>(LogEventLevel level, Exception exception, string messageTemplate,
            T0 propertyValue0, T1 propertyValue1, T2 propertyValue2) =>
            _logger.Write(level, exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1,
                propertyValue2);

        [System.Security.SecurityCritical]
        public void Write(LogEventLevel level, Exception exception, string messageTemplate,
            params object[] propertyValues) =>
            _logger.Write(level, exception, SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public bool IsEnabled(LogEventLevel level) => _logger.IsEnabled(level);

        [System.Security.SecurityCritical]
        public void Verbose(string messageTemplate) => _logger.Verbose(messageTemplate);

        [System.Security.SecurityCritical]
        public void Verbose<T>(string messageTemplate, T propertyValue) =>
            _logger.Verbose(SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Verbose<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) =>
            _logger.Verbose(SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Verbose<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1,
            T2 propertyValue2) =>
            _logger.Verbose(SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Verbose(string messageTemplate, params object[] propertyValues) =>
            _logger.Verbose(SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public void Verbose(Exception exception, string messageTemplate) => _logger.Verbose(exception, messageTemplate);

        [System.Security.SecurityCritical]
        public void Verbose<T>(Exception exception, string messageTemplate, T propertyValue) =>
            _logger.Verbose(exception, SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Verbose<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0,
            T1 propertyValue1) =>
            _logger.Verbose(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Verbose<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0,
            T1 propertyValue1, T2 propertyValue2) =>
            _logger.Verbose(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Verbose(Exception exception, string messageTemplate, params object[] propertyValues) =>
            _logger.Verbose(exception, SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public void Debug(string messageTemplate) => _logger.Debug(messageTemplate);

        [System.Security.SecurityCritical]
        public void Debug<T>(string messageTemplate, T propertyValue) =>
            _logger.Debug(SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Debug<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) =>
            _logger.Debug(SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Debug<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2) =>
            _logger.Debug(SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Debug(string messageTemplate, params object[] propertyValues) =>
            _logger.Debug(SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public void Debug(Exception exception, string messageTemplate) => _logger.Debug(exception, messageTemplate);

        [System.Security.SecurityCritical]
        public void Debug<T>(Exception exception, string messageTemplate, T propertyValue) =>
            _logger.Debug(exception, SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Debug<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1) =>
            _logger.Debug(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Debug<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1,
            T2 propertyValue2) =>
            _logger.Debug(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Debug(Exception exception, string messageTemplate, params object[] propertyValues) =>
            _logger.Debug(exception, SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public void Information(string messageTemplate) => _logger.Information(messageTemplate);

        [System.Security.SecurityCritical]
        public void Information<T>(string messageTemplate, T propertyValue) =>
            _logger.Information(SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Information<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) =>
            _logger.Information(SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Information<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1,
            T2 propertyValue2) =>
            _logger.Information(SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Information(string messageTemplate, params object[] propertyValues) =>
            _logger.Information(SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public void Information(Exception exception, string messageTemplate) =>
            _logger.Information(exception, messageTemplate);

        [System.Security.SecurityCritical]
        public void Information<T>(Exception exception, string messageTemplate, T propertyValue) =>
            _logger.Information(exception, SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Information<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0,
            T1 propertyValue1) =>
            _logger.Information(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Information<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0,
            T1 propertyValue1, T2 propertyValue2) =>
            _logger.Information(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1,
                propertyValue2);

        [System.Security.SecurityCritical]
        public void Information(Exception exception, string messageTemplate, params object[] propertyValues) =>
            _logger.Information(exception, SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public void Warning(string messageTemplate) => _logger.Warning(messageTemplate);

        [System.Security.SecurityCritical]
        public void Warning<T>(string messageTemplate, T propertyValue) =>
            _logger.Warning(SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Warning<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) =>
            _logger.Warning(SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Warning<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2) =>
            _logger.Warning(SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Warning(string messageTemplate, params object[] propertyValues) =>
            _logger.Warning(SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public void Warning(Exception exception, string messageTemplate) => _logger.Warning(exception, messageTemplate);

        [System.Security.SecurityCritical]
        public void Warning<T>(Exception exception, string messageTemplate, T propertyValue) =>
            _logger.Warning(exception, SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Warning<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1) =>
            _logger.Warning(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Warning<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1,
            T2 propertyValue2) =>
            _logger.Warning(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Warning(Exception exception, string messageTemplate, params object[] propertyValues) =>
            _logger.Warning(exception, SanitizeString(messageTemplate), propertyValues);

        /// <summary>
        /// This class uses it internally with exception messages as the template; because this
        /// overload skips SanitizeString, any line breaks in those messages are kept.
        /// </summary>
        [System.Security.SecurityCritical]
        public void Error(string messageTemplate) => _logger.Error(messageTemplate);

        [System.Security.SecurityCritical]
        public void Error<T>(string messageTemplate, T propertyValue) =>
            _logger.Error(SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Error<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) =>
            _logger.Error(SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Error<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2) =>
            _logger.Error(SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Error(string messageTemplate, params object[] propertyValues) =>
            _logger.Error(SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public void Error(Exception exception, string messageTemplate) => _logger.Error(exception, messageTemplate);

        [System.Security.SecurityCritical]
        public void Error<T>(Exception exception, string messageTemplate, T propertyValue) =>
            _logger.Error(exception, SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Error<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1) =>
            _logger.Error(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Error<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0,
            T1 propertyValue1,
            T2 propertyValue2) =>
            _logger.Error(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Error(Exception exception, string messageTemplate, params object[] propertyValues) =>
            _logger.Error(exception, SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public void Fatal(string messageTemplate) => _logger.Fatal(messageTemplate);

        [System.Security.SecurityCritical]
        public void Fatal<T>(string messageTemplate, T propertyValue) =>
            _logger.Fatal(SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Fatal<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) =>
            _logger.Fatal(SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Fatal<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2) =>
            _logger.Fatal(SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Fatal(string messageTemplate, params object[] propertyValues) =>
            _logger.Fatal(SanitizeString(messageTemplate), propertyValues);

        [System.Security.SecurityCritical]
        public void Fatal(Exception exception, string messageTemplate) => _logger.Fatal(exception, messageTemplate);

        [System.Security.SecurityCritical]
        public void Fatal<T>(Exception exception, string messageTemplate, T propertyValue) =>
            _logger.Fatal(exception, SanitizeString(messageTemplate), propertyValue);

        [System.Security.SecurityCritical]
        public void Fatal<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1) =>
            _logger.Fatal(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1);

        [System.Security.SecurityCritical]
        public void Fatal<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1,
            T2 propertyValue2) =>
            _logger.Fatal(exception, SanitizeString(messageTemplate), propertyValue0, propertyValue1, propertyValue2);

        [System.Security.SecurityCritical]
        public void Fatal(Exception exception, string messageTemplate, params object[] propertyValues) =>
            _logger.Fatal(exception, SanitizeString(messageTemplate), propertyValues);

        /// <summary>
        /// Binds against the sanitized template, so property binding sees the same text that a
        /// sanitized write would log.
        /// </summary>
        [System.Security.SecurityCritical]
        public bool BindMessageTemplate(string messageTemplate, object[] propertyValues,
            out MessageTemplate parsedTemplate, out IEnumerable<LogEventProperty> boundProperties) =>
            _logger.BindMessageTemplate(SanitizeString(messageTemplate), propertyValues, out parsedTemplate,
                out boundProperties);

        [System.Security.SecurityCritical]
        public bool BindProperty(string propertyName, object value, bool destructureObjects, out LogEventProperty property) =>
            _logger.BindProperty(propertyName, value, destructureObjects, out property);

        #endregion

        /// <summary>
        /// Combines the external storage path with the folder name and creates the directory,
        /// including missing parents, when it is absent. The path is returned either way.
        /// </summary>
        private static string GetPathToLogFolder(IEnvironmentInfo environmentInfo, string logFolderName)
        {
            var logFolder = Path.Combine(environmentInfo?.ExternalStoragePath, logFolderName);
            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

            return logFolder;
        }

        private void TryCloseOlderLogFiles()
        {
            // Searches subfolders too, so per-domain logs from earlier runs are included. Each
            // *.log path other than CurrentLogFile, compared as an exact string, is handed to
            // CloseOldLog.
            foreach (var logFile in Directory.GetFiles(_logFolder, "*.log", SearchOption.AllDirectories))
            {
                try
                {
                    if (logFile != _logFile.CurrentLogFile)
                    {
                        _logFile.CloseOldLog(logFile);
                        Information(FormattableString.Invariant($"Log file was closed: {logFile}"));
                    }
                }
                catch (Exception e)
                {
                    // The try/catch is per file, so one failure is logged and the loop moves on to
                    // the remaining files.
                    Error("Failed to close log file " + logFile + ".", e);
                }
            }
        }

        private void LogClientInfo()
        {
            // The text comes from the device information's string form; if that value is null, the
            // invariant interpolation yields an empty string there.
            Information(FormattableString.Invariant($"Client Information: {_deviceInformation}"));
        }

        [System.Security.SecurityCritical]
        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first. The two LogFile instances are disposed only on explicit
            // disposal, when disposing is true.
            base.Dispose(disposing);
            if (!disposing)
            {
                return;
            }

            _logFile.Dispose();
            _unexpectedErrorsLogFile.Dispose();
        }

        /// <summary>
        /// Flattens line breaks to spaces so that one entry stays on one line. "\r\n" is replaced
        /// first so it becomes a single space: "a\r\nb\nc" becomes "a b c", whereas replacing "\r"
        /// and "\n" separately would give two spaces after "a".
        /// </summary>
        private static string SanitizeString(string message)
        {
            // Null and empty strings are returned unchanged, so null templates still reach Serilog
            // as null.
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }
            return message.Replace("\r\n", " ")
                .Replace("\r", " ")
                .Replace("\n", " ");
        }
    }
}
