// Stand-in for EmbedIO's HTTP context types (IHttpContext, IHttpRequest, IHttpResponse) and the
// context/response extension methods its callers use. The response body is buffered and sent when
// the request has been handled, so a status code set after writing still counts.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using EmbedIO.Routing;

namespace EmbedIO
{
    public interface IHttpContext
    {
        IHttpRequest Request { get; }
        IHttpResponse Response { get; }
        RouteMatch Route { get; }

        /// <summary>The path below the base route of the module handling the request.</summary>
        string RequestedPath { get; }
    }

    public interface IHttpRequest
    {
        string HttpMethod { get; }
        Uri Url { get; }
        string RawUrl { get; }
        NameValueCollection Headers { get; }
        NameValueCollection QueryString { get; }
        string ContentType { get; }
        Encoding ContentEncoding { get; }
        Stream InputStream { get; }
    }

    public interface IHttpResponse
    {
        int StatusCode { get; set; }
        string ContentType { get; set; }
        WebHeaderCollection Headers { get; }
        Stream OutputStream { get; }
    }

    internal sealed class HttpRequestImpl : IHttpRequest
    {
        private readonly HttpListenerRequest _request;

        public HttpRequestImpl(HttpListenerRequest request) => _request = request;

        public string HttpMethod => _request.HttpMethod;
        public Uri Url => _request.Url;
        public string RawUrl => _request.RawUrl;
        public NameValueCollection Headers => _request.Headers;
        public NameValueCollection QueryString => _request.QueryString;
        public string ContentType => _request.ContentType;
        public Encoding ContentEncoding => _request.ContentEncoding ?? Encoding.UTF8;
        public Stream InputStream => _request.InputStream;
    }

    internal sealed class HttpResponseImpl : IHttpResponse
    {
        public int StatusCode { get; set; } = 200;
        public string ContentType { get; set; }
        public WebHeaderCollection Headers { get; } = new WebHeaderCollection();
        public Stream OutputStream { get; } = new MemoryStream();
    }

    internal sealed class HttpContextImpl : IHttpContext
    {
        private readonly HttpListenerContext _listenerContext;
        private readonly HttpResponseImpl _response = new HttpResponseImpl();

        public HttpContextImpl(HttpListenerContext listenerContext)
        {
            _listenerContext = listenerContext;
            Request = new HttpRequestImpl(listenerContext.Request);
            Route = RouteMatch.None(Request.Url.AbsolutePath);
        }

        public IHttpRequest Request { get; }
        public IHttpResponse Response => _response;
        public RouteMatch Route { get; private set; }
        public string RequestedPath => Route.SubPath;

        internal void SetRoute(RouteMatch route) => Route = route;

        internal void Complete()
        {
            var target = _listenerContext.Response;
            try
            {
                target.StatusCode = _response.StatusCode;
                foreach (string name in _response.Headers)
                {
                    target.Headers[name] = _response.Headers[name];
                }
                if (_response.ContentType != null)
                {
                    target.ContentType = _response.ContentType;
                }
                var body = ((MemoryStream)_response.OutputStream).ToArray();
                target.ContentLength64 = body.Length;
                target.OutputStream.Write(body, 0, body.Length);
                target.OutputStream.Close();
            }
            catch (HttpListenerException)
            {
                // The client went away; nothing more to send.
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    public static class HttpResponseExtensions
    {
        /// <summary>Tells the client and any proxy not to keep the response.</summary>
        public static void DisableCaching(this IHttpResponse response)
        {
            response.Headers["Cache-Control"] = "no-store, no-cache, must-revalidate, max-age=0";
            response.Headers["Pragma"] = "no-cache";
            response.Headers["Expires"] = "0";
        }
    }

    public static class HttpContextExtensions
    {
        /// <summary>
        /// Status codes outside 300–399 are not rejected here, unlike EmbedIO, which throws
        /// ArgumentException for them.
        /// </summary>
        public static void Redirect(this IHttpContext context, string location, int statusCode = (int)HttpStatusCode.Found)
        {
            context.Response.StatusCode = statusCode;
            context.Response.Headers["Location"] = location;
        }

        public static async Task SendStringAsync(this IHttpContext context, string content, string contentType, Encoding encoding)
        {
            encoding ??= Encoding.UTF8;
            context.Response.ContentType = contentType + "; charset=" + encoding.WebName;
            var bytes = encoding.GetBytes(content ?? string.Empty);
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }

        public static Task SendStandardHtmlAsync(this IHttpContext context, int statusCode)
        {
            var title = $"{statusCode} - {(HttpStatusCode)statusCode}";
            context.Response.StatusCode = statusCode;
            return context.SendStringAsync(
                $"<html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1></body></html>",
                "text/html",
                Encoding.UTF8);
        }
    }
}
