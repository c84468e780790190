/*
 * Bridges HTTP requests that arrive from another application domain into a Nancy engine and
 * carries the result back. ProcessRequest turns the incoming request into a Nancy Request and has
 * the engine handle it. It then copies the status, headers, content type and body into a response
 * object. Any exception along the way is logged and yields a null response, so no exception leaves
 * the method. The instance is kept alive indefinitely, so a proxy held by the other domain stays
 * usable.
 */
namespace Nfield.Capi.Client.Core.Nancy
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using global::Nancy;
    using global::Nancy.Extensions;
    using global::Nancy.Helpers;
    using global::Nancy.IO;
    using TordeRia;
    using Infrastructure;
    using Serilog;
    using ClientData;

    public class NancyServiceCrossAppDomainRequestProcessor : MarshalByRefObject, ICrossAppDomainRequestProcessor
    {
        private readonly Serilog.ILogger _log;
        private readonly INancyEngine _engine;

        public NancyServiceCrossAppDomainRequestProcessor(Serilog.ILogger log, INancyEngine engine)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(engine, "engine");

            _log = log.ForContext(GetType());
            _engine = engine;
        }

        /// <summary>
        /// Returns null when building the request, handling it in the engine, converting the
        /// response or disposing the context throws, so callers must expect a null response.
        /// </summary>
        public CrossAppDomainHttpResponse ProcessRequest(CrossAppDomainHttpRequest request)
        {
            CrossAppDomainHttpResponse crossAppDomainHttpResponse = null;
            try
            {
                var nancyRequest = ConvertSerializableRequestToNancyRequest(request);

                // The context is disposed only after the response has been copied, so the response
                // body must be fully written out inside this block.
                using (var nancyContext = _engine.HandleRequest(nancyRequest))
                {
                    try
                    {
                        crossAppDomainHttpResponse = ConvertNancyResponseToSerializableResponse(nancyContext.Response);
                    }
                    catch (Exception exception)
                    {
                        _log.Error("Error while converting nancy response to serializable response: '{0}'", exception);
                    }
                }
            }
            catch (Exception exception)
            {
                _log.Error("Error while converting serializable request to nancy request: '{0}'", exception);
            }

            return crossAppDomainHttpResponse;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Memory stream is not disposed by Nancy either but since it is fully managed it is garbage collected anyway.")]
        private static Request ConvertSerializableRequestToNancyRequest(CrossAppDomainHttpRequest request)
        {
            var uri = request.Url;
            // The request path is made relative to the interview base path: every case-sensitive
            // "/Interview" substring is removed and the rest is URL-decoded, so
            // "/Interview/page%20one" becomes "/page one". A default port becomes null so it is
            // not repeated in the URL.
            var url = new Url
                          {
                              Scheme = uri.Scheme,
                              HostName = uri.Host,
                              Port = uri.IsDefaultPort ? null : (int?)uri.Port,
                              BasePath = new Uri(ScreensUrls.InterviewUrl).AbsolutePath,
                              Path = HttpUtility.UrlDecode(uri.AbsolutePath.Replace("/Interview", string.Empty)),
                              Query = uri.Query,
                              Fragment = uri.Fragment
                          };

            // A missing body becomes an empty stream, so Nancy is always handed a readable body.
            var memoryStream = request.Body == null ? new MemoryStream() : new MemoryStream(request.Body);
            return new Request(request.HttpMethod, url, RequestStream.FromStream(memoryStream), request.Headers.ToDictionary(), null);
        }

        private static CrossAppDomainHttpResponse ConvertNancyResponseToSerializableResponse(Response nancyResponse)
        {
            var crossAppDomainHttpResponse = new CrossAppDomainHttpResponse();

            foreach (var header in nancyResponse.Headers)
            {
                crossAppDomainHttpResponse.Headers.Add(header.Key, header.Value);
            }

            crossAppDomainHttpResponse.ContentType = nancyResponse.ContentType;
            crossAppDomainHttpResponse.StatusCode = (int)nancyResponse.StatusCode;

            using (var memoryStream = new MemoryStream())
            {
                // Contents is a delegate that writes the body into the supplied stream; capturing
                // it in memory turns it into a byte array that fits in the response object.
                nancyResponse.Contents.Invoke(memoryStream);
                crossAppDomainHttpResponse.Body = memoryStream.ToArray();
            }

            return crossAppDomainHttpResponse;
        }

        /// <summary>
        /// Returning null from InitializeLifetimeService gives the remoting object no lease, so it
        /// does not expire while the other domain still holds its proxy.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public override object InitializeLifetimeService()
        {
            // Because we want this to live forever
            return null;
        }
    }
}
