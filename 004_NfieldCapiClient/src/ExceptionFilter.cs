/*
 * Returns whether an exception should be logged to App Center, judged by its type and message
 * text. LogToAppCenter returns false for null, for the network and TLS exception types found by
 * IsOrContains, for IOExceptions whose message mentions a shut-down socket or a peer reset, and
 * for AggregateExceptions whose message matches a disposed listener or EAI_NODATA. Any other
 * exception returns true. The class is bound as the singleton IExceptionFilter and holds only
 * constant message fragments.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Forms.Core.Logging.Sinks;
using Java.Net;
using Javax.Net.Ssl;

namespace Nfield.Capi.Client
{
    [Binding(typeof(IExceptionFilter), Behavior = BindingBehavior.Singleton)]
    public class ExceptionFilter : IExceptionFilter
    {
        private const string listener = "Listener";
        private const string httpListener = "System.Net.HttpListener";
        private const string connResetByPeer = "Connection reset by peer";
        private const string socketDown = "The socket has been shut down";
        private const string eaiNoData = "EAI_NODATA";

        public bool LogToAppCenter(System.Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            if (exception
                .IsOrContains<SocketTimeoutException>()
                || exception.IsOrContains<UnknownHostException>()
                || exception.IsOrContains<SocketException>()
                   || exception.IsOrContains<SSLException>()
                   || exception.IsOrContains<SSLHandshakeException>())
            {
                return false;
            }

            if (exception is IOException
                && exception.Message.ContainsAny(socketDown, connResetByPeer))
            {
                return false;
            }

            // The ObjectDisposedException messages are built at run time from the object names, so
            // the text matched is whatever the runtime produces for a disposed Listener or
            // System.Net.HttpListener.
            if (exception is System.AggregateException
                && exception.Message.ContainsAny(
                    new System.ObjectDisposedException(listener).Message,
                    new System.ObjectDisposedException(httpListener).Message,
                    eaiNoData))
            {
                return false;
            }

            return true;
        }
    }
}
