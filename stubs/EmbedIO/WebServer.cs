// Stand-in for the EmbedIO web server (EmbedIO.WebServer and its options, state and builder
// extensions): a small server over System.Net.HttpListener that hands each request to the first
// registered module whose base route matches, in the order the modules were added.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using EmbedIO.Routing;
using EmbedIO.WebApi;

namespace EmbedIO
{
    public enum HttpListenerMode
    {
        EmbedIO,
        Microsoft,
    }

    public enum WebServerState
    {
        Created,
        Loading,
        Listening,
        Stopped,
    }

    public class WebServerStateChangedEventArgs : EventArgs
    {
        public WebServerStateChangedEventArgs(WebServerState oldState, WebServerState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public WebServerState OldState { get; }
        public WebServerState NewState { get; }
    }

    public class WebServerOptions
    {
        public List<string> UrlPrefixes { get; } = new List<string>();
        public HttpListenerMode Mode { get; private set; }

        public WebServerOptions WithUrlPrefix(string urlPrefix)
        {
            // HttpListener wants prefixes that end with a slash.
            UrlPrefixes.Add(urlPrefix.EndsWith("/", StringComparison.Ordinal) ? urlPrefix : urlPrefix + "/");
            return this;
        }

        public WebServerOptions WithMode(HttpListenerMode mode)
        {
            Mode = mode;
            return this;
        }
    }

    public delegate Task HttpExceptionHandlerCallback(IHttpContext context, IHttpException httpException);

    public class WebServer : IDisposable
    {
        private readonly WebServerOptions _options = new WebServerOptions();
        private readonly List<IWebModule> _modules = new List<IWebModule>();
        private HttpExceptionHandlerCallback _httpExceptionHandler;
        private HttpListener _listener;
        private WebServerState _state = WebServerState.Created;

        public WebServer(Action<WebServerOptions> configure)
        {
            configure?.Invoke(_options);
        }

        public event EventHandler<WebServerStateChangedEventArgs> StateChanged;

        public WebServerState State
        {
            get => _state;
            private set
            {
                if (_state == value)
                {
                    return;
                }
                var old = _state;
                _state = value;
                StateChanged?.Invoke(this, new WebServerStateChangedEventArgs(old, value));
            }
        }

        public IReadOnlyList<IWebModule> Modules => _modules;

        internal void AddModule(IWebModule module) => _modules.Add(module);

        public void HandleHttpException(HttpExceptionHandlerCallback handler) => _httpExceptionHandler = handler;

        public async Task RunAsync(CancellationToken cancellationToken = default)
        {
            State = WebServerState.Loading;
            // Mode is ignored and System.Net.HttpListener is always used, unlike EmbedIO, which
            // uses its own listener in EmbedIO mode.
            _listener = new HttpListener();
            foreach (var prefix in _options.UrlPrefixes)
            {
                _listener.Prefixes.Add(prefix);
            }
            _listener.Start();
            State = WebServerState.Listening;

            using (cancellationToken.Register(() => _listener.Stop()))
            {
                try
                {
                    while (!cancellationToken.IsCancellationRequested && _listener.IsListening)
                    {
                        var listenerContext = await _listener.GetContextAsync().ConfigureAwait(false);
                        _ = Task.Run(() => HandleContextAsync(listenerContext));
                    }
                }
                catch (HttpListenerException) when (cancellationToken.IsCancellationRequested || !_listener.IsListening)
                {
                }
                catch (ObjectDisposedException) when (cancellationToken.IsCancellationRequested || !_listener.IsListening)
                {
                }
                finally
                {
                    _listener.Close();
                    State = WebServerState.Stopped;
                }
            }
        }

        private async Task HandleContextAsync(HttpListenerContext listenerContext)
        {
            var context = new HttpContextImpl(listenerContext);
            try
            {
                var handled = false;
                foreach (var module in _modules)
                {
                    var match = RouteTemplate.MatchPrefix(module.BaseRoute, context.Request.Url.AbsolutePath);
                    if (match == null)
                    {
                        continue;
                    }
                    context.SetRoute(match);
                    if (await module.HandleRequestAsync(context).ConfigureAwait(false) && module.IsFinalHandler)
                    {
                        handled = true;
                        break;
                    }
                }

                if (!handled)
                {
                    throw new HttpException((int)HttpStatusCode.NotFound);
                }
            }
            catch (Exception ex) when (ex is IHttpException)
            {
                await SendHttpExceptionAsync(context, (IHttpException)ex).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await SendHttpExceptionAsync(context, new HttpException((int)HttpStatusCode.InternalServerError, ex.Message)).ConfigureAwait(false);
            }

            context.Complete();
        }

        private async Task SendHttpExceptionAsync(HttpContextImpl context, IHttpException httpException)
        {
            context.Response.OutputStream.SetLength(0);
            context.Response.StatusCode = httpException.StatusCode;
            if (_httpExceptionHandler != null)
            {
                try
                {
                    await _httpExceptionHandler(context, httpException).ConfigureAwait(false);
                    return;
                }
                catch (Exception)
                {
                    context.Response.OutputStream.SetLength(0);
                }
            }
            await context.SendStandardHtmlAsync(httpException.StatusCode).ConfigureAwait(false);
        }

        public void Dispose()
        {
            if (_listener != null && _listener.IsListening)
            {
                _listener.Stop();
            }
        }
    }

    public static class WebServerExtensions
    {
        public static TServer WithModule<TServer>(this TServer server, IWebModule module)
            where TServer : WebServer
        {
            server.AddModule(module);
            return server;
        }

        public static TServer WithWebApi<TServer>(this TServer server, string baseRoute, Action<WebApiModule> configure)
            where TServer : WebServer
        {
            var module = new WebApiModule(baseRoute);
            configure?.Invoke(module);
            server.AddModule(module);
            return server;
        }
    }
}
