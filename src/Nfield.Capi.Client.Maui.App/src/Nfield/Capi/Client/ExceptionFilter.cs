/*
 * Decides whether an exception should be logged to App Center. It returns false for null and for
 * expected network failures: an exception that is or contains a socket, host lookup or SSL error,
 * IO errors about a shut down or reset socket, and aggregate errors about a disposed listener or
 * EAI_NODATA. Any other exception returns true.
 */
using Java.Net;
using Javax.Net.Ssl;
using System;
using System.IO;
using Nfield.Capi.Client.Maui.Core.Logging.Sinks;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client;

[Binding(typeof(IExceptionFilter), Behavior = BindingBehavior.Exclusive)]
public class ExceptionFilter : IExceptionFilter
{
	private const string listener = "Listener";
	private const string httpListener = "System.Net.HttpListener";
	private const string connResetByPeer = "Connection reset by peer";
	private const string socketDown = "The socket has been shut down";
	private const string eaiNoData = "EAI_NODATA";

	public bool LogToAppCenter(Exception exception)
	{
		if (exception == null) { return false; }

		if (exception.IsOrContains<SocketTimeoutException>()
			|| exception.IsOrContains<UnknownHostException>()
			|| exception.IsOrContains<SocketException>()
			|| exception.IsOrContains<SSLException>()
			|| exception.IsOrContains<SSLHandshakeException>())
		{
			return false;
		}

		if (exception is IOException && exception.Message.ContainsAny(socketDown, connResetByPeer))
		{
			return false;
		}

		// The expected texts are built from ObjectDisposedException messages for the two listener
		// names, so the match follows the runtime's own wording.
		if (exception is AggregateException && exception.Message.ContainsAny(new ObjectDisposedException(listener).Message, new ObjectDisposedException(httpListener).Message, eaiNoData))
		{
			return false;
		}

		return true;
	}
}
