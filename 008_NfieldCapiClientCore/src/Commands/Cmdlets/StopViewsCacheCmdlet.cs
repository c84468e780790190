/*
 * Tells the local views-caching server to stop its warm-up. Execute waits for the interview
 * service and, only if it is running, issues one HTTP read against the stop warm-up URL on a fixed
 * local base address. Any exception is logged as a warning and swallowed, so failures to stop do
 * not reach the caller.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Infrastructure;
    using TordeRia.Logging;
    using Serilog;
    using Ensure = TordeRia.Ensure;

    [CmdletDefinition(CmdletTokens.StopViewsCache)]
    public class StopViewsCacheCmdlet : CmdletBase
    {
        private readonly ILogger _log;
        private readonly IInterviewServiceManager _interviewServiceManager;
        private readonly Communication.IWebClientFactory _webClientFactory;
        public StopViewsCacheCmdlet(
            ILogger log,
            IInterviewServiceManager interviewServiceManager,
            Communication.IWebClientFactory webClientFactory)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(interviewServiceManager, "interviewServiceManager");
            Ensure.ArgumentNotNull(webClientFactory, "webClientFactory");
            // The logger is tagged with the runtime type so its entries name this cmdlet.
            this._log = log.ForContext(this.GetType());
            _interviewServiceManager = interviewServiceManager;
            _webClientFactory = webClientFactory;
        }

        protected override void Execute()
        {
            StopViewsCache();
        }

        private void StopViewsCache()
        {
            try
            {
                if (!this._interviewServiceManager.WaitForRunning())
                {
                    return;
                }

                // Do not use baseUrlbecause it always refers to "https://127.0.0.1"
                // -> The warm servers are running however using http (no encrytption and thus no dynamic port) 
                const string StaticBase = "http://127.0.0.1:8080";
                string uri = ScreensUrls.BuildStopWarmUpUrl();
                // Only the request matters: the response stream is closed without being read.
                _webClientFactory.Create(StaticBase, string.Empty, string.Empty, false).OpenRead(uri, false).Close();
            }
            catch (Exception ex)
            {
                this._log.WithCustomProperty("Message", ex.Message).Warning("Exception while stopping views caching process");
            }
        }
    }
}
