/*
 * Leaves the current interview by navigating to a return URL and then resetting state to its
 * default. The URL is the parameter's Url followed by an action word that comes from the Suspend
 * and SaveData flags. The navigation target is formed by appending "/" and the action to the URI's
 * AbsoluteUri.
 */
using System;
using System.Globalization;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Nfield;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("ExitInterview")]
    public class ExitInterviewCommand : CommandBase<ExitInterviewCommandParameter>
    {
        private readonly INavigationProvider _navigationProvider;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly ILogger _log;
        private readonly IStateManager _stateManager;

        public ExitInterviewCommand(INavigationProvider navigationProvider, ICurrentInterviewRepository currentInterviewRepository, ILogger log, IStateManager stateManager)
        {
            Ensure.ArgumentNotNull(navigationProvider, "navigationProvider");
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(log, "log");

            _navigationProvider = navigationProvider;
            _currentInterviewRepository = currentInterviewRepository;
            _log = log.ForContext(this.GetType());
            _stateManager = stateManager;
        }

        protected override void Execute(ExitInterviewCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                // Suspend wins over SaveData. Suspend true gives "pause" whatever SaveData is,
                // both flags false give "discard", and SaveData true alone keeps "stop".
                string action = "stop";
                if (!parameter.Suspend && !parameter.SaveData)
                {
                    action = "discard";
                }
                else if (parameter.Suspend)
                {
                    action = "pause";
                }

                Exit(parameter.Url, action);
            }
            finally
            {
                //This function is synchrounous and will never result in an exception, so calling Complete before or after Exit is irrelevant
                onComplete(CommandResult.Ok);

                // Because both calls sit in finally, the state reset and onComplete run even when
                // Exit throws, for example on a null Url. The exception still propagates
                // afterwards.
                _stateManager.OnDefault();
            }
        }

        private void Exit(Uri uri, string action)
        {
            _log.Debug("Exit result: " + action);
            Ensure.ArgumentNotNull(uri, "uri");
            // For example, an AbsoluteUri ending in "/result" with the action "pause" yields a URL
            // ending in "/result/pause".
            string returnUrl = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", uri.AbsoluteUri, action);
            _navigationProvider.GoToUrl(returnUrl);
        }
    }
}
