namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;

    using Nfield.Capi.Client.Core.Utilities;

    using Serilog;

    /// <summary>
    /// Processes a request for interviewing.
    /// </summary>
    [Binding(typeof(InterviewRequestHandler))]
    internal class InterviewRequestHandler : IHttpRequestHandler
    {
        private readonly IInterviewServiceManager _interviewServiceManager;

        private readonly ILogger _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="InterviewRequestHandler"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="interviewServiceManager">The interview service manager.</param>
        public InterviewRequestHandler(ILogger log, IInterviewServiceManager interviewServiceManager)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(interviewServiceManager, "interviewServiceManager");

            this._log = log.ForContext(this.GetType());

            this._interviewServiceManager = interviewServiceManager;
        }

        /// <summary>
        /// Returns true if this instance can process a given request.
        /// </summary>
        /// <param name="routeData">
        /// The route data.
        /// </param>
        /// <returns>True if this instance can process a given request.</returns>
        public bool CanProcess(IRequestRouteData routeData)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");

            // Matches any path starting with /Interview/, ignoring case. Handlers are tried in
            // order, so more specific routes must come before this one in the handler list.
            return routeData.Url.AbsolutePath.StartsWith("/Interview/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Processes a web request.
        /// </summary>
        /// <param name="routeData">
        /// The route data.
        /// </param>
        /// <param name="request">The request to process.</param>
        /// <param name="response">
        /// where result is written tho.
        /// </param>
        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");
            Ensure.ArgumentNotNull(request, "request");
            Ensure.ArgumentNotNull(response, "response");

            // The request is copied into a serializable form, since it is handed to the interview
            // service as plain data rather than as listener objects.
            CrossAppDomainHttpRequest serializedRequest = ConvertToSerializedRequest(request);

            CrossAppDomainHttpResponse serializedResponse = this._interviewServiceManager.Service.ProcessRequest(serializedRequest);

            // A null reply leaves the response untouched. The engine then closes it with the
            // listener's default status and an empty body.
            if (serializedResponse != null)
            {
                ConvertToHttpResponse(serializedResponse, response);
            }
            else
            {
                this._log.Debug("Null response for interviewing.");
            }
        }

        private static CrossAppDomainHttpRequest ConvertToSerializedRequest(IHttpRequest request)
        {
            CrossAppDomainHttpRequest result = new CrossAppDomainHttpRequest { Url = request.Url, HttpMethod = request.HttpMethod };

            // Each header name is copied with its combined value from the NameValueCollection.
            foreach (string header in request.Headers)
            {
                result.Headers.Add(header, request.Headers[header]);
            }

            if (request.HasEntityBody)
            {
                // The body is read fully into memory, and only when one is present. Otherwise Body
                // keeps whatever default CrossAppDomainHttpRequest gives it.
                result.Body = StreamExtensions.ToByteArray(request.InputStream);
            }

            return result;
        }

        private static void ConvertToHttpResponse(CrossAppDomainHttpResponse appDomainResponse, IHttpResponse httpResponse)
        {
            httpResponse.StatusCode = appDomainResponse.StatusCode;
            // The status and content type must be set before the headers and body, because the
            // body write commits the response.
            httpResponse.ContentType = appDomainResponse.ContentType;
            foreach (string header in appDomainResponse.Headers)
            {
                httpResponse.AddHeader(header, appDomainResponse.Headers[header]);
            }

            httpResponse.CopyToOutputStream(appDomainResponse.Body);
        }
    }
}
