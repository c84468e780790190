/*
 * Runs a small in-process HTTP server. Start launches a background loop that opens an HttpListener
 * on the configured base address, raises ListeningStarted, and then repeatedly waits on a
 * semaphore before asking the listener for the next request. Each received context is handled on
 * the thread pool by the first configured handler whose CanProcess accepts it, and the response
 * stream is closed afterwards. A single cancellation token, shared by the loop and its
 * continuations, lets Halt stop accepting work before the listener is stopped.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    using TordeRia.DependencyInjection;
    using TordeRia.Logging;

    using Serilog;

    [Binding(typeof(ILightweightWebserverEngine))]
    internal class LightWeightWebServerEngine : ILightweightWebserverEngine, IDisposable
    {
        private readonly ILogger _log;

        private readonly ILightWeightWebServerConfiguration _configuration;

        /// <summary>
        /// _listener and _semaphore are created on the background thread in StartListening, not in
        /// the constructor.
        /// </summary>
        private HttpListener _listener;

        private SemaphoreSlim _semaphore;

        /// <summary>
        /// Halt cancels this source. The loop check, the semaphore wait and the handling
        /// continuation all observe its token.
        /// </summary>
        private readonly CancellationTokenSource _requestCancellationTokenSource;

        private readonly CancellationToken _requestCancellationToken;

        public event EventHandler ListeningStarted;

        protected virtual void OnListeningStarted()
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler handler = ListeningStarted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        [SuppressMessage(
          "Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "called by dependency resolver")]
        public LightWeightWebServerEngine(ILogger log,  ILightWeightWebServerConfiguration configuration)
        {
            this._log = log.ForContext(this.GetType());

            this._log.Debug("Initializing light weight web server.");

            this._configuration = configuration;

            this._requestCancellationTokenSource = new CancellationTokenSource();
            this._requestCancellationToken = this._requestCancellationTokenSource.Token;
        }

        public void Start()
        {
            this._log.Debug("Starting light weight web server.");

            // StartListening runs for the lifetime of the server, so it gets its own task. The
            // continuation only logs if the loop itself throws, for example when the listener
            // fails to start.
            Task.Factory.StartNew(this.StartListening).ContinueWith(
                previousTask =>
                {
                    this._log.Error(previousTask.Exception, "Exception in listener loop");
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer.HttpResponseExtensions.CreateInternalServerErrorResponse(Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer.IHttpResponse,System.String)", Justification = "Internal use only")]
        private void HandleRequest(Task<HttpListenerContext> listenerTask)
        {
            this._semaphore.Release();

            // Result neither blocks nor throws here because this continuation only runs for tasks
            // that completed successfully.
            var context = new HttpContext(listenerTask.Result);

            try
            {
                this.HandleRequest(context);
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, goes into the 500 body as
                // well as the log.
                var errorMessage = string.Format(CultureInfo.InvariantCulture, "Exception thrown during handling of request '{0}': {1}", context.Request.Url, e);
                this._log.WithCustomProperty("RequestUrl", context.Request.Url).Error(e, "Exception thrown during handling of request");
                context.Response.CreateInternalServerErrorResponse(errorMessage);
            }
            finally
            {
                // Closing the output stream ends the response. It runs whether handling succeeded
                // or failed.
                this.CleanupHttpContext(context);
            }
        }

        private void CleanupHttpContext(HttpContext context)
        {
            // Any error raised while closing is logged as a warning and not rethrown, so it does
            // not fault the continuation.
            try
            {
                context.Response.OutputStream.Close();
            }
            catch (Exception exception)
            {
                this._log.Warning(exception, "Error while cleaning up listener context");
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer.HttpResponseExtensions.CreateInternalServerErrorResponse(Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer.IHttpResponse,System.String)", Justification = "Internal use only")]
        private void HandleRequest(HttpContext context)
        {
            var routeData = new RequestRouteData(context.Request);

            // Order matters: the first handler whose CanProcess returns true takes the request,
            // and later handlers are never asked.
            foreach (var requestHandler in this._configuration.RequestHandlers)
            {
                if (requestHandler.CanProcess(routeData))
                {
                    requestHandler.ProcessRequest(routeData, context.Request, context.Response);
                    return;
                }
            }

            // A request that no handler matches gets a 500 response naming its URL, not a 404.
            var errorMessage = string.Format(CultureInfo.InvariantCulture, "No request handler associated with request '{0}'", context.Request.Url);
            context.Response.CreateInternalServerErrorResponse(errorMessage);
        }

        public void Halt()
        {
            this._log.Debug("Stopping light weight web server.");
            // Cancelling before Stop means that pending GetContext tasks which fault because the
            // listener stopped are seen as cancelled. Their continuation then skips the release
            // and the error log.
            this._requestCancellationTokenSource.Cancel();
            try
            {
                this._listener.Stop();
            }
            catch (InvalidOperationException)
            {
                this._log.Warning("Stopping the webserver listener failed. Activity Destroy will continue.");
            }
        }

        public void Dispose()
        {
            // Halt runs first so that cancellation is signalled before the token source it uses is
            // disposed.
            this.Halt();
            this._requestCancellationTokenSource.Dispose();
            this._semaphore.Dispose();
            this._listener.Close();
        }

        private void StartListening()
        {
            this._listener = new HttpListener();
            // The base address becomes the listener prefix, and HttpListener requires prefixes to
            // end with '/'.
            this._listener.Prefixes.Add(_configuration.BaseAddress.ToString());
            this._listener.Start();

            this._log.Debug("Started listening for incoming requests.");
            // Raised on the background thread after the listener has started, so subscribers know
            // requests can now be received.
            this.OnListeningStarted();

            try
            {
                // The initial and maximum counts are both the configured limit. For example, a
                // limit of 4 allows four GetContext calls to be pending before Wait blocks.
                this._semaphore = new SemaphoreSlim(
                    this._configuration.MaxNrOfConcurrentRequestHandlers, this._configuration.MaxNrOfConcurrentRequestHandlers);

                // Each pass waits for a free slot and then registers one asynchronous GetContext.
                // The loop does not wait for the request itself.
                while (this._listener.IsListening)
                {
                    if (this._requestCancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // Throws OperationCanceledException when Halt cancels during the wait, which
                    // ends the loop through the catch below.
                    this._semaphore.Wait(this._requestCancellationToken);

                    var listenerTask = Task<HttpListenerContext>.Factory.FromAsync(this._listener.BeginGetContext, this._listener.EndGetContext, null);
                    listenerTask.ContinueWith(
                        previousTask =>
                            {
                                // A failed GetContext frees its slot and is logged, unless
                                // cancellation has already been requested.
                                if (!this._requestCancellationToken.IsCancellationRequested)
                                {
                                    this._semaphore.Release();
                                    this._log.Error(previousTask.Exception, "Exception while getting listener context");
                                }
                            }, TaskContinuationOptions.OnlyOnFaulted);
                    // Handling is skipped if the token is already cancelled, and otherwise runs on
                    // the default thread-pool scheduler. The final continuation logs anything
                    // HandleRequest throws outside its own try block, such as a failure in the
                    // semaphore release or in building the context.
                    listenerTask.ContinueWith(this.HandleRequest, this._requestCancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default)
                                .ContinueWith(
                                    previousTask =>
                                        {
                                            this._log.Error(previousTask.Exception, "Exception while handling request");
                                        },
                                    TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the semaphore wait is the normal way the loop ends after
                // Halt.
                this._log.Debug("Operation cancelled.");
            }
        }
    }
}
