/*
 * Handles a back press by mapping the current screen to the screen one level up. When the state
 * manager forbids going back, nothing happens. Otherwise any open dialog is released first, and
 * the URL of the current page picks the step. Interviews ask whether to exit; survey, sampling
 * point, address and appointment screens navigate upwards with flags telling the target page which
 * list to show; any other screen asks whether to leave the application. Survey and sampling point
 * ids for the upward navigation come from the parameters of the page being shown, not from the
 * command parameter.
 */
using System;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.Repositories;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Registered as "BackButton"; the parameter carries the URL of the page on which back was
    /// pressed.
    /// </summary>
    [CommandDefinition("BackButton", false)]
    public class BackButtonCommand : CommandBase<BackButtonCommandParameter>
    {
        private readonly IContextProvider _contextProvider;
        private readonly IDialogPlugin _dialogPlugin;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly INavigationProvider _navigationProvider;
        private readonly IStateManager _stateManager;
        private readonly ILogger _logger;

        public BackButtonCommand(IContextProvider contextProvider, IDialogPlugin dialogPlugin, ICurrentInterviewRepository currentInterviewRepository, INavigationProvider navigationProvider, IStateManager stateManager, ILogger logger)
        {
            Ensure.ArgumentNotNull(contextProvider, nameof(contextProvider));
            Ensure.ArgumentNotNull(dialogPlugin, nameof(dialogPlugin));
            Ensure.ArgumentNotNull(currentInterviewRepository, nameof(currentInterviewRepository));
            Ensure.ArgumentNotNull(navigationProvider, nameof(navigationProvider));
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(logger, nameof(logger));

            _contextProvider = contextProvider;
            _dialogPlugin = dialogPlugin;
            _currentInterviewRepository = currentInterviewRepository;
            _navigationProvider = navigationProvider;
            _stateManager = stateManager;
            // The logger is tagged with this command's type so its entries can be told apart from
            // other sources.
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(BackButtonCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, nameof(parameter));
            Unused.Parameter(onComplete);

            // A disallowed back press returns silently, without logging and without releasing a
            // dialog.
            if (!_stateManager.IsBackButtonAllowed)
            {
                return;
            }

            _logger.WithCustomProperty("CurrentUrl", parameter.CurrentUrl).Debug("StateManager - Back button is allowed.");

            // Any dialog flagged on the current page is released before the navigation or the next
            // dialog below.
            ReleaseDialogIfDisplayed();

            // The URL checks run in this order and the first match wins, so exactly one branch
            // runs per press.
            if (ScreensUrls.IsInterviewUrl(parameter.CurrentUrl))
            {
                // An interview counts as started when the current interview repository holds a
                // non-empty address id; this flag is passed to the exit dialog.
                var currentInterviewWasStarted = !string.IsNullOrEmpty(_currentInterviewRepository.AddressId);
                _dialogPlugin.ShowExitInterviewDialog(currentInterviewWasStarted);
            }
            else if (ScreensUrls.IsSurveyUrl(parameter.CurrentUrl))
            {
                var data = new JObject { ["GoToSurveyList"] = true };

                _navigationProvider.GoToUrl(ScreensUrls.SurveyListPage, data);
            }
            else if (ScreensUrls.IsSamplingPointUrl(parameter.CurrentUrl))
            {
                // The survey id is read from the current page's parameters and passed both in the
                // navigation data and as the separate survey argument of GoToUrl.
                var surveyId = (string)_contextProvider.CurrentPageParameters["SurveyId"];
                var data = new JObject { ["SurveyId"] = surveyId, ["GoToSamplingPointList"] = true };

                _navigationProvider.GoToUrl(ScreensUrls.SurveyPage, data, surveyId);
            }
            else if (ScreensUrls.IsAddressUrl(parameter.CurrentUrl))
            {
                var surveyId = (string)_contextProvider.CurrentPageParameters["SurveyId"];
                var data = new JObject
                {
                    ["SurveyId"] = surveyId,
                    ["SamplingPointId"] = _contextProvider.CurrentPageParameters["SamplingPointId"],
                    ["GoToAddressList"] = true
                };

                _navigationProvider.GoToUrl(ScreensUrls.SamplingPointPage, data, surveyId);
            }
            else if (ScreensUrls.IsAppointmentUrl(parameter.CurrentUrl))
            {
                // Appointment screens go back exactly as address screens do: to the sampling point
                // page with the address list requested.
                var surveyId = (string)_contextProvider.CurrentPageParameters["SurveyId"];
                var data = new JObject
                {
                    ["SurveyId"] = surveyId,
                    ["SamplingPointId"] = _contextProvider.CurrentPageParameters["SamplingPointId"],
                    ["GoToAddressList"] = true
                };

                _navigationProvider.GoToUrl(ScreensUrls.SamplingPointPage, data, surveyId);
            }
            else
            {
                // Any URL that matches none of the known screen kinds ends in the exit application
                // dialog.
                _dialogPlugin.ShowExitApplicationDialog();
            }
        }

        /// <summary>
        /// Looks up "isDisplayingDialog" with an ordinal, case-sensitive key match. The dialog is
        /// released only when the flag is present and true; a missing flag or absent page
        /// parameters do nothing.
        /// </summary>
        private void ReleaseDialogIfDisplayed()
        {
            if (_contextProvider.CurrentPageParameters != null)
            {
                var isDisplayingDialogFlag = _contextProvider.CurrentPageParameters.GetValue("isDisplayingDialog", System.StringComparison.Ordinal);
                if (isDisplayingDialogFlag != null && (bool)isDisplayingDialogFlag)
                {
                    _dialogPlugin.ReleaseDialog();
                }
            }
        }
    }
}
