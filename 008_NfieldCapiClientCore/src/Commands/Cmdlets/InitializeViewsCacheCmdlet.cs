using System;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Infrastructure;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// Warms the interview screen cache by requesting a warm-up URL from the local interview
    /// service once it is running.
    /// </summary>
    [CmdletDefinition("InitializeViewsCache")]
    public class InitializeViewsCacheCmdlet : CmdletBase
    {
        private readonly ILogger _log;
        private readonly IInterviewServiceManager _interviewServiceManager;
        private readonly IWebClientFactory _webClientFactory;

        public InitializeViewsCacheCmdlet(ILogger log, IInterviewServiceManager interviewServiceManager, IWebClientFactory webClientFactory)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(interviewServiceManager, "interviewServiceManager");
            Ensure.ArgumentNotNull(webClientFactory, "webClientFactory");

            this._log = log.ForContext(this.GetType());
            this._interviewServiceManager = interviewServiceManager;
            this._webClientFactory = webClientFactory;
        }

        protected override void Execute()
        {
            // Execute in a new task to not block the calling thread
            // When we warm up the cache the user can be asked to accept something e.g. permissions to storage.
            // If that is blocking the calling thread it is impossible for the user to interact with it.
            Task.Factory.StartNew(this.InitializeViewsCache);
        }

        /// <summary>
        /// Runs on a background task with no caller waiting, so every exception is caught and only
        /// logged as a warning.
        /// </summary>
        private void InitializeViewsCache()
        {
            try
            {
                // The request is made only when the interview service reports that it is running.
                // Otherwise nothing is requested.
                if (this._interviewServiceManager.WaitForRunning())
                {
                    var url = ScreensUrls.BuildWarmUpUrl(CurrentUser.Current.DomainId);
                    // The response is only opened and closed at once; its content is never read.
                    this._webClientFactory.Create("http://127.0.0.1:8080", string.Empty, string.Empty, false).OpenRead(url, false).Close();
                }
            }
            catch (Exception ex)
            {
                this._log.WithCustomProperty("Message", ex.Message).Warning("Exception while initializing views cache");
            }
        }
    }
}
