/*
 * Warms up the local interview service's views for the current user's domain. Once the service
 * manager reports the service running, it sends one request to a domain-specific warm-up URL on
 * the loopback address, port 8080, then closes the response. Any exception is logged as a warning
 * and swallowed, so the cmdlet never fails its caller.
 */
using System;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Infrastructure;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("InitializeViewsCache")]
	public class InitializeViewsCacheCmdlet : CmdletBaseAsync
	{
		private readonly ILogger _log;
		private readonly IInterviewServiceManager _interviewServiceManager;
		private readonly IWebClientFactory _webClientFactory;
		private readonly IHttpClientSession _httpClientSession;
		private readonly ICurrentUser _currentUser;

		public InitializeViewsCacheCmdlet(
			ILogger log,
			IInterviewServiceManager interviewServiceManager,
			IWebClientFactory webClientFactory,
			IHttpClientSession httpClientSession,
			ICurrentUser currentUser)
		{
			Ensure.ArgumentNotNull(log, "log");
			Ensure.ArgumentNotNull(interviewServiceManager, "interviewServiceManager");
			Ensure.ArgumentNotNull(webClientFactory, "webClientFactory");
			Ensure.ArgumentNotNull(httpClientSession, "httpClientSession");
			Ensure.ArgumentNotNull(currentUser, "currentUser");

			// The logger is scoped to this cmdlet's concrete type.
			_log = log.ForContext(GetType());
			_interviewServiceManager = interviewServiceManager;
			_webClientFactory = webClientFactory;
			_httpClientSession = httpClientSession;
			_currentUser = currentUser;
		}

		protected override async Task ExecuteAsync()
		{
			try
			{
				// If the service manager returns false, the cmdlet does nothing and logs nothing.
				if (_interviewServiceManager.WaitForServiceRunning())
				{
					var url = ScreensUrls.BuildWarmUpUrl(_currentUser.DomainId);

					// The web client is built around the session's HttpClient for the internal
					// server, with the fixed local base address.
					var webclient = _webClientFactory.Create("http://127.0.0.1:8080", _httpClientSession.HttpClientForInternalSever, false);
					var response = await webclient.OpenReadAsync(url, false).ConfigureAwait(false);
					// Only the request matters, so the response stream is closed immediately
					// without reading its body.
					response.Close();
				}
			}
			catch (Exception ex)
			{
				// Only the exception message is recorded, as a custom property on the warning; the
				// exception object itself is not passed to the log.
				_log
					.WithCustomProperty("Message", ex.Message)
					.Warning("Exception while initializing views cache");
			}
		}
	}
}
