/*
 * Wraps a Serilog ILogger so it can be used across an application-domain boundary. Because the
 * class derives from MarshalByRefObject, callers in another domain hold a proxy, and each call
 * runs against the wrapped logger in the domain where the wrapper was created. The logging,
 * level-check and binding members pass their arguments unchanged to the wrapped logger and return
 * its result. The ForContext members differ: they wrap the enriched logger they get back in a new
 * NancyLogger, so a derived logger is also passed by reference.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Nfield.Capi.Client.Core
{
	[SecurityCritical]
	public class NancyLogger : MarshalByRefObject, ILogger
	{
		/// <summary>
		/// Not null-checked in the constructor, so a null base logger only fails when the first
		/// call is forwarded to it.
		/// </summary>
		private readonly ILogger _baseLog;
		public NancyLogger(ILogger baseLog)
		{
			_baseLog = baseLog;
		}

		/// <summary>
		/// A null lease means the remoting infrastructure never expires this object, so a proxy
		/// held in another domain stays usable however long it sits idle.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Each ForContext overload builds a new wrapper around the enriched logger instead of
		/// returning it directly, so callers never get back the base logger's own type; the
		/// original wrapper and its _baseLog stay unchanged.
		/// </summary>
		[SecurityCritical]
		public ILogger ForContext(ILogEventEnricher enricher)
		{
			return new NancyLogger(_baseLog.ForContext(enricher));
		}

		/// <summary>
		/// The enricher sequence is passed through as given, so any null or empty-sequence handling
		/// is left to the wrapped logger.
		/// </summary>
		[SecurityCritical]
		public ILogger ForContext(IEnumerable<ILogEventEnricher> enrichers)
		{
			return new NancyLogger(_baseLog.ForContext(enrichers));
		}

		/// <summary>
		/// destructureObjects is forwarded explicitly, so the false default applies only when the
		/// caller leaves it out.
		/// </summary>
		[SecurityCritical]
		public ILogger ForContext(string propertyName, object value, bool destructureObjects = false)
		{
			return new NancyLogger(_baseLog.ForContext(propertyName, value, destructureObjects));
		}

		/// <summary>
		/// The type argument is forwarded as is rather than converted to a Type here, so the
		/// wrapped logger alone decides how the source context is named.
		/// </summary>
		[SecurityCritical]
		public ILogger ForContext<TSource>()
		{
			return new NancyLogger(_baseLog.ForContext<TSource>());
		}

		/// <summary>
		/// This is the overload the action classes call with GetType(), so their per-class loggers
		/// are NancyLogger instances whenever this wrapper is what they were given.
		/// </summary>
		[SecurityCritical]
		public ILogger ForContext(Type source)
		{
			return new NancyLogger(_baseLog.ForContext(source));
		}

		/// <summary>
		/// Takes an already built event, so no template is parsed here; level filtering is left
		/// entirely to the wrapped logger.
		/// </summary>
		[SecurityCritical]
		public void Write(LogEvent logEvent)
		{
			_baseLog.Write(logEvent);
		}

		/// <summary>
		/// The Write overloads take the level as a parameter; the Verbose through Fatal families
		/// below differ only in that the level comes from the method name.
		/// </summary>
		[SecurityCritical]
		public void Write(LogEventLevel level, string messageTemplate)
		{
			_baseLog.Write(level, messageTemplate);
		}

		/// <summary>
		/// The one-, two- and three-value generic overloads keep their values typed, so value types
		/// are not boxed into an object array as they are in the params overload.
		/// </summary>
		[SecurityCritical]
		public void Write<T>(LogEventLevel level, string messageTemplate, T propertyValue)
		{
			_baseLog.Write(level, messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Write<T0, T1>(LogEventLevel level, string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Write(level, messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Write<T0, T1, T2>(LogEventLevel level, string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2)
		{
			_baseLog.Write(level, messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		/// <summary>
		/// propertyValues is passed as the array itself rather than re-expanded, so the wrapped
		/// logger sees the same elements; a null array is forwarded unchanged.
		/// </summary>
		[SecurityCritical]
		public void Write(LogEventLevel level, string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Write(level, messageTemplate, propertyValues);
		}

		/// <summary>
		/// The exception overloads attach the exception to the event, while the template still
		/// supplies the message text; a null exception is forwarded as is.
		/// </summary>
		[SecurityCritical]
		public void Write(LogEventLevel level, Exception exception, string messageTemplate)
		{
			_baseLog.Write(level, exception, messageTemplate);
		}

		[SecurityCritical]
		public void Write<T>(LogEventLevel level, Exception exception, string messageTemplate, T propertyValue)
		{
			_baseLog.Write(level, exception, messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Write<T0, T1>(LogEventLevel level, Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Write(level, exception, messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Write<T0, T1, T2>(LogEventLevel level, Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2)
		{
			_baseLog.Write(level, exception, messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Write(LogEventLevel level, Exception exception, string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Write(level, exception, messageTemplate, propertyValues);
		}

		/// <summary>
		/// Lets callers skip building costly arguments when the level would be dropped; the answer
		/// comes wholly from the wrapped logger.
		/// </summary>
		[SecurityCritical]
		public bool IsEnabled(LogEventLevel level)
		{
			return _baseLog.IsEnabled(level);
		}

		/// <summary>
		/// Verbose is Serilog's lowest level, so these calls are the first to be dropped when the
		/// wrapped logger's minimum level is raised.
		/// </summary>
		[SecurityCritical]
		public void Verbose(string messageTemplate)
		{
			_baseLog.Verbose(messageTemplate);
		}

		[SecurityCritical]
		public void Verbose<T>(string messageTemplate, T propertyValue)
		{
			_baseLog.Verbose(messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Verbose<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Verbose(messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Verbose<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2)
		{
			_baseLog.Verbose(messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Verbose(string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Verbose(messageTemplate, propertyValues);
		}

		/// <summary>
		/// The exception variants of each level mirror the plain ones, with the exception passed
		/// first, exactly as in the Write family above.
		/// </summary>
		[SecurityCritical]
		public void Verbose(Exception exception, string messageTemplate)
		{
			_baseLog.Verbose(exception, messageTemplate);
		}

		[SecurityCritical]
		public void Verbose<T>(Exception exception, string messageTemplate, T propertyValue)
		{
			_baseLog.Verbose(exception, messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Verbose<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Verbose(exception, messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Verbose<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2)
		{
			_baseLog.Verbose(exception, messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Verbose(exception, messageTemplate, propertyValues);
		}

		/// <summary>
		/// The action classes log their serialized parameters at this level; the JSON is built by
		/// the caller before the call, whether or not Debug is enabled.
		/// </summary>
		[SecurityCritical]
		public void Debug(string messageTemplate)
		{
			_baseLog.Debug(messageTemplate);
		}

		[SecurityCritical]
		public void Debug<T>(string messageTemplate, T propertyValue)
		{
			_baseLog.Debug(messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Debug<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Debug(messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Debug<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2)
		{
			_baseLog.Debug(messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Debug(string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Debug(messageTemplate, propertyValues);
		}

		[SecurityCritical]
		public void Debug(Exception exception, string messageTemplate)
		{
			_baseLog.Debug(exception, messageTemplate);
		}

		[SecurityCritical]
		public void Debug<T>(Exception exception, string messageTemplate, T propertyValue)
		{
			_baseLog.Debug(exception, messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Debug<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Debug(exception, messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Debug<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2)
		{
			_baseLog.Debug(exception, messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Debug(exception, messageTemplate, propertyValues);
		}

		/// <summary>
		/// Information sits between Debug and Warning; like every other level here, nothing is
		/// filtered in the wrapper itself.
		/// </summary>
		[SecurityCritical]
		public void Information(string messageTemplate)
		{
			_baseLog.Information(messageTemplate);
		}

		[SecurityCritical]
		public void Information<T>(string messageTemplate, T propertyValue)
		{
			_baseLog.Information(messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Information<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Information(messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Information<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1,
			T2 propertyValue2)
		{
			_baseLog.Information(messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Information(string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Information(messageTemplate, propertyValues);
		}

		[SecurityCritical]
		public void Information(Exception exception, string messageTemplate)
		{
			_baseLog.Information(exception, messageTemplate);
		}

		[SecurityCritical]
		public void Information<T>(Exception exception, string messageTemplate, T propertyValue)
		{
			_baseLog.Information(exception, messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Information<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0,
			T1 propertyValue1)
		{
			_baseLog.Information(exception, messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Information<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0,
			T1 propertyValue1, T2 propertyValue2)
		{
			_baseLog.Information(exception, messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Information(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Information(exception, messageTemplate, propertyValues);
		}

		/// <summary>
		/// Warning calls keep the same template and property order as the Write overloads, so
		/// structured properties bind in the same way.
		/// </summary>
		[SecurityCritical]
		public void Warning(string messageTemplate)
		{
			_baseLog.Warning(messageTemplate);
		}

		[SecurityCritical]
		public void Warning<T>(string messageTemplate, T propertyValue)
		{
			_baseLog.Warning(messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Warning<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Warning(messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Warning<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1,
			T2 propertyValue2)
		{
			_baseLog.Warning(messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Warning(string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Warning(messageTemplate, propertyValues);
		}

		[SecurityCritical]
		public void Warning(Exception exception, string messageTemplate)
		{
			_baseLog.Warning(exception, messageTemplate);
		}

		[SecurityCritical]
		public void Warning<T>(Exception exception, string messageTemplate, T propertyValue)
		{
			_baseLog.Warning(exception, messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Warning<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0,
			T1 propertyValue1)
		{
			_baseLog.Warning(exception, messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Warning<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0,
			T1 propertyValue1, T2 propertyValue2)
		{
			_baseLog.Warning(exception, messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Warning(exception, messageTemplate, propertyValues);
		}

		/// <summary>
		/// Error overloads carry the exception-first variants the action classes use in their catch
		/// blocks to log failures with their serialized context.
		/// </summary>
		[SecurityCritical]
		public void Error(string messageTemplate)
		{
			_baseLog.Error(messageTemplate);
		}

		[SecurityCritical]
		public void Error<T>(string messageTemplate, T propertyValue)
		{
			_baseLog.Error(messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Error<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Error(messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Error<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2)
		{
			_baseLog.Error(messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Error(string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Error(messageTemplate, propertyValues);
		}

		[SecurityCritical]
		public void Error(Exception exception, string messageTemplate)
		{
			_baseLog.Error(exception, messageTemplate);
		}

		[SecurityCritical]
		public void Error<T>(Exception exception, string messageTemplate, T propertyValue)
		{
			_baseLog.Error(exception, messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Error<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Error(exception, messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Error<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1,
			T2 propertyValue2)
		{
			_baseLog.Error(exception, messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Error(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Error(exception, messageTemplate, propertyValues);
		}

		/// <summary>
		/// Fatal is the highest level, so these calls pass any minimum-level setting the wrapped
		/// logger has; sinks and filters still apply.
		/// </summary>
		[SecurityCritical]
		public void Fatal(string messageTemplate)
		{
			_baseLog.Fatal(messageTemplate);
		}

		[SecurityCritical]
		public void Fatal<T>(string messageTemplate, T propertyValue)
		{
			_baseLog.Fatal(messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Fatal<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Fatal(messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Fatal<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2)
		{
			_baseLog.Fatal(messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Fatal(string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Fatal(messageTemplate, propertyValues);
		}

		[SecurityCritical]
		public void Fatal(Exception exception, string messageTemplate)
		{
			_baseLog.Fatal(exception, messageTemplate);
		}

		[SecurityCritical]
		public void Fatal<T>(Exception exception, string messageTemplate, T propertyValue)
		{
			_baseLog.Fatal(exception, messageTemplate, propertyValue);
		}

		[SecurityCritical]
		public void Fatal<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1)
		{
			_baseLog.Fatal(exception, messageTemplate, propertyValue0, propertyValue1);
		}

		[SecurityCritical]
		public void Fatal<T0, T1, T2>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1,
			T2 propertyValue2)
		{
			_baseLog.Fatal(exception, messageTemplate, propertyValue0, propertyValue1, propertyValue2);
		}

		[SecurityCritical]
		public void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			_baseLog.Fatal(exception, messageTemplate, propertyValues);
		}
		/// <summary>
		/// Parsing and binding happen entirely in the wrapped logger, which also assigns both out
		/// values; the wrapper adds no caching, so each call parses the template again.
		/// </summary>
		[SecurityCritical]
		public bool BindMessageTemplate(string messageTemplate, object[] propertyValues, out MessageTemplate parsedTemplate, out IEnumerable<LogEventProperty> boundProperties)
		{
			return _baseLog.BindMessageTemplate(messageTemplate, propertyValues, out parsedTemplate, out boundProperties);
		}

		/// <summary>
		/// The property is built by the wrapped logger, and the bool reports whether binding
		/// succeeded; property is passed back exactly as the wrapped logger set it.
		/// </summary>
		[SecurityCritical]
		public bool BindProperty(string propertyName, object value, bool destructureObjects, out LogEventProperty property)
		{
			return _baseLog.BindProperty(propertyName, value, destructureObjects, out property);
		}
	}
}
