/*
 * Tells the local interview service to stop caching views. It waits for the service to run, then
 * requests the stop warm-up URL through a web client built on the internal server HTTP client. The
 * response is closed without being read. Any exception is logged as a warning and not rethrown, so
 * callers see no failure.
 */
using System;
using System.Threading.Tasks;

using Serilog;

using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Infrastructure;

using TordeRia;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("StopViewsCache")]
    public class StopViewsCacheCmdlet : CmdletBaseAsync
    {
        private readonly ILogger _log;
        private readonly IInterviewServiceManager _interviewServiceManager;
        private readonly IWebClientFactory _webClientFactory;
        private readonly IHttpClientSession _httpClientSession;

        public StopViewsCacheCmdlet(
            ILogger log,
            IInterviewServiceManager interviewServiceManager,
            IWebClientFactory webClientFactory,
            IHttpClientSession httpClientSession)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(interviewServiceManager, nameof(interviewServiceManager));
            Ensure.ArgumentNotNull(webClientFactory, nameof(webClientFactory));
            Ensure.ArgumentNotNull(httpClientSession, nameof(httpClientSession));

            // Log entries carry this cmdlet's type as their context.
            _log = log.ForContext(GetType());
            _interviewServiceManager = interviewServiceManager;
            _webClientFactory = webClientFactory;
            _httpClientSession = httpClientSession;
        }

        protected override async Task ExecuteAsync()
        {
            try
            {
                // If the service is not reported as running, no request is sent and nothing is
                // logged.
                if (_interviewServiceManager.WaitForServiceRunning())
                {
                    var url = ScreensUrls.BuildStopWarmUpUrl();

                    var webClient = _webClientFactory.Create("http://127.0.0.1:8080", _httpClientSession.HttpClientForInternalSever);
                    // ConfigureAwait(false) is used because nothing after the await needs the
                    // caller's context.
                    var response = await webClient.OpenReadAsync(url, false).ConfigureAwait(false);
                    // The body is not read; the stream is closed as soon as it is returned.
                    response.Close();
                }
            }
            catch (Exception e)
            {
                _log.WithCustomProperty("Message", e.Message).Warning("Exception while stopping views caching process");
            }
        }
    }
}
