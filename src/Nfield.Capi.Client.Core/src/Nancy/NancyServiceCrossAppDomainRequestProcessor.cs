/*
 * Carries an HTTP request across an AppDomain boundary into a Nancy engine and carries the reply
 * back. A serializable request is rebuilt as a Nancy Request, handled by the engine, and the Nancy
 * Response is flattened into a serializable response. The engine and logger given at construction
 * are shared by all calls. Any failure is logged and the caller gets null instead of an exception.
 */
using System;
using Nfield.Capi.Client.Core.Infrastructure;
using TordeRia;
using Serilog;
using Nancy;
using Nancy.Extensions;
using Nancy.Helpers;
using Nancy.IO;
using SysUri = System.Uri;

namespace Nfield.Capi.Client.Core.Nancy
{
    public class NancyServiceCrossAppDomainRequestProcessor : MarshalByRefObject, ICrossAppDomainRequestProcessor
    {
        private readonly ILogger _log;
        private readonly INancyEngine _engine;

        public NancyServiceCrossAppDomainRequestProcessor(ILogger log, INancyEngine engine)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(engine, "engine");

            // ForContext tags every log entry written by this instance with its concrete type.
            _log = log.ForContext(GetType());
            _engine = engine;
        }

        // This method gets serialised and called across AppDomains
        [System.Security.SecurityCritical]
        public CrossAppDomainHttpResponse ProcessRequest(CrossAppDomainHttpRequest request)
        {
            // Stays null if building, handling or converting throws, so null is the failure signal
            // returned to the other domain.
            CrossAppDomainHttpResponse response = null;

            // A null request returns null at once, without touching the engine or the log.
            if (request == null)
            {
                return null;
            }

            try
            {
                // The response is converted inside both using blocks, so its body is written out
                // before the request and the context are disposed.
                using (var nRequest = ConvertSerializableRequestToNancyRequest(request))
                using (var context = _engine.HandleRequest(nRequest))
                {
                    // The inner catch logs conversion failures separately; everything before it,
                    // including engine errors, falls to the outer catch.
                    try
                    {
                        response = ConvertNancyResponseToSerializableResponse(context.Response);
                    }
                    catch (Exception e)
                    {
                        _log.Error("Error while converting nancy response to serializable response: '{0}'", e);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Error while converting serializable request to nancy request: '{0}'", e);
            }

            return response;
        }

        private static Request ConvertSerializableRequestToNancyRequest(CrossAppDomainHttpRequest request)
        {
            var uri = request.Url;

            // A default port becomes null, and the path loses "/Interview" before decoding, e.g.
            // "/Interview/Start%20Page" becomes "/Start Page" under the interview base path.
            var url = new Url
            {
                Scheme = uri.Scheme,
                HostName = uri.Host,
                Port = uri.IsDefaultPort
                        ? null
                        : (int?) uri.Port,
                BasePath = new SysUri(ClientData.ScreensUrls.InterviewUrl).AbsolutePath,
                Path = HttpUtility.UrlDecode(uri.AbsolutePath.Replace("/Interview", string.Empty)),
                Query = uri.Query,
                Fragment = uri.Fragment
            };

            // A null body becomes an empty stream, so Nancy always gets a readable stream.
            var requestBody = request.Body == null
                                      ? new System.IO.MemoryStream()
                                      : new System.IO.MemoryStream(request.Body);
            var req = new Request(
                request.HttpMethod,
                url,
                RequestStream.FromStream(requestBody),
                request.Headers.ToDictionary());

            return req;
        }

        private static CrossAppDomainHttpResponse ConvertNancyResponseToSerializableResponse(Response nancyResponse)
        {
            var result = new CrossAppDomainHttpResponse();
            
            foreach (var h in nancyResponse.Headers)
            {
                result.Headers.Add(h.Key, h.Value);
            }
            
            result.ContentType = nancyResponse.ContentType;
            
            result.StatusCode = (int) nancyResponse.StatusCode;

            using (var bodyStream = new System.IO.MemoryStream())
            {
                // Contents writes the body into the stream, and the bytes are copied into an array
                // that can be serialized back to the caller.
                nancyResponse.Contents(bodyStream);
                result.Body = bodyStream.ToArray();
            }
            
            return result;
        }
        
        public override object InitializeLifetimeService()
        {
            // This seems to be what is needed to ensure that our instance
            // remains forever in the main app domain. Alternatively, there
            // might be something that determines the life time by
            // inspecting this object before, but returning null should
            // be fine.
            return null;
        }
    }
}
