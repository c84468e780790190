// Stand-in for EmbedIO's module types (IWebModule, WebModuleBase) and its HTTP exceptions.
using System;
using System.Net;
using System.Threading.Tasks;

namespace EmbedIO
{
    public interface IWebModule
    {
        string BaseRoute { get; }
        bool IsFinalHandler { get; }

        /// <summary>Returns false when the module found nothing to do for the request.</summary>
        Task<bool> HandleRequestAsync(IHttpContext context);
    }

    public abstract class WebModuleBase : IWebModule
    {
        protected WebModuleBase(string baseRoute)
        {
            BaseRoute = baseRoute;
        }

        public string BaseRoute { get; }

        public abstract bool IsFinalHandler { get; }

        protected abstract Task OnRequestAsync(IHttpContext context);

        public virtual async Task<bool> HandleRequestAsync(IHttpContext context)
        {
            await OnRequestAsync(context).ConfigureAwait(false);
            return true;
        }
    }

    public interface IHttpException
    {
        int StatusCode { get; }
        string Message { get; }
    }

    public class HttpException : Exception, IHttpException
    {
        public HttpException(int statusCode)
            : this(statusCode, ((HttpStatusCode)statusCode).ToString())
        {
        }

        public HttpException(int statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    /// <summary>An internal error of the server's own code; answered as a 500 page.</summary>
    public class EmbedIOInternalErrorException : Exception
    {
        public EmbedIOInternalErrorException(string message)
            : base(message)
        {
        }
    }
}
