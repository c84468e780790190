/*
 * Handles a back request by using the current URL to choose one action: close an open dialog,
 * offer to leave an interview, move one level up the survey, sampling point and address hierarchy,
 * or offer to exit the application. Nothing happens when the state manager reports that back is
 * not allowed. The isDisplayingDialog flag in the context provider's current page parameters is
 * checked before any navigation. The SurveyId and SamplingPointId found there are forwarded so the
 * parent page opens on the right list.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using ClientData;
    using CommandParameters;
    using TordeRia.Logging;
    using Newtonsoft.Json.Linq;
    using TordeRia;
    using Plugins;
    using Providers;
    using Repositories;
    using Serilog;

    [CommandDefinition("BackButton")]
    public class BackButtonCommand : CommandBase<BackButtonCommandParameter>
    {
        #region Attributes

        private readonly IContextProvider _contextProvider;
        private readonly IDialogPlugin _dialogPlugin;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly INavigationProvider _navigationProvider;
        private readonly IStateManager _stateManager;
        /// <summary>
        /// Set in the constructor through ForContext, so every entry written by this command
        /// carries its type.
        /// </summary>
        private readonly ILogger _logger;

        #endregion Attributes

        #region Constructor

        public BackButtonCommand(
            IContextProvider contextProvider,
            IDialogPlugin dialogPlugin,
            ICurrentInterviewRepository currentInterviewRepository,
            INavigationProvider navigationProvider,
            IStateManager stateManager,
            ILogger logger)
        {
            Ensure.ArgumentNotNull(contextProvider, "contextProvider");
            Ensure.ArgumentNotNull(dialogPlugin, "dialogPlugin");
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            Ensure.ArgumentNotNull(navigationProvider, "navigationProvider");
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(logger, "logger");

            _contextProvider = contextProvider;

            _dialogPlugin = dialogPlugin;
            _currentInterviewRepository = currentInterviewRepository;
            _navigationProvider = navigationProvider;
            _stateManager = stateManager;
            _logger = logger.ForContext(GetType());
        }

        #endregion Constructor

        #region Public methods

        protected override void Execute(BackButtonCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Unused.Parameter(onComplete);

            // When back is not allowed, the command returns at once, with no logging, dialog or
            // navigation.
            if (!_stateManager.IsBackButtonAllowed)
            {
                return;
            }

            _logger.WithCustomProperty("CurrentUrl", parameter.CurrentUrl).Debug("StateManager - Back button is allowed.");

            // Are we in an interview?
            if (ScreensUrls.IsInterviewUrl(parameter.CurrentUrl))
            {
                // A missing isDisplayingDialog key gives null, which leads to the exit-interview
                // dialog rather than a release.
                JToken isDisplayingDialog = _contextProvider.CurrentPageParameters.GetValue("isDisplayingDialog", StringComparison.OrdinalIgnoreCase);
                if ((isDisplayingDialog != null) && (bool)isDisplayingDialog)
                {
                    _dialogPlugin.ReleaseDialog();
                }
                else
                {
                    // The save option is offered only when the interview is tied to an address. A
                    // null or empty AddressId gives false, so the dialog appears without it.
                    bool withSaveOption = !string.IsNullOrEmpty(_currentInterviewRepository.AddressId);
                    _dialogPlugin.ShowExitInterviewDialog(withSaveOption);
                }
            }
            else
            {
                // Outside interviews the page parameters may be null. The cast to bool? makes a
                // missing key or a false value unequal to true, so only an explicit true releases
                // the dialog.
                if ((_contextProvider.CurrentPageParameters != null) && (bool?)_contextProvider.CurrentPageParameters.GetValue("isDisplayingDialog", StringComparison.OrdinalIgnoreCase) == true)
                {
                    _dialogPlugin.ReleaseDialog();
                }
                else if (ScreensUrls.IsSurveyUrl(parameter.CurrentUrl))
                {
                    // From a survey page, back leads to the survey list.
                    var goToSurveyListParameters = new JObject
                                                   {
                                                       { "GoToSurveyList", true }
                                                   };
                    _navigationProvider.GoToUrl(ScreensUrls.SurveyListPage, goToSurveyListParameters);
                }
                else if (ScreensUrls.IsSamplingPointUrl(parameter.CurrentUrl))
                {
                    // From a sampling point page, back reopens the survey page on its sampling
                    // point list. The string cast gives null when SurveyId is absent.
                    var surveyId = (string)_contextProvider.CurrentPageParameters["SurveyId"];
                    var goToSamplingPointParameters = new JObject
                                                      {
                                                          { "SurveyId", surveyId },
                                                          { "GoToSamplingPointList", true }
                                                      };
                    _navigationProvider.GoToUrl(ScreensUrls.SurveyPage, goToSamplingPointParameters, surveyId);
                }
                else if (ScreensUrls.IsAddressUrl(parameter.CurrentUrl))
                {
                    // From an address page, back returns to the sampling point page, passing both
                    // identifiers so that page opens its address list.
                    var surveyId = (string)_contextProvider.CurrentPageParameters["SurveyId"];
                    var goToAddressParameters = new JObject
                                                {
                                                    { "SurveyId", surveyId },
                                                    { "SamplingPointId", _contextProvider.CurrentPageParameters["SamplingPointId"] },
                                                    { "GoToAddressList", true }
                                                };
                    _navigationProvider.GoToUrl(ScreensUrls.SamplingPointPage, goToAddressParameters, surveyId);
                }
                else if (ScreensUrls.IsAppointmentUrl(parameter.CurrentUrl))
                {
                    // Appointment pages use the same destination and parameters as address pages.
                    var surveyId = (string)_contextProvider.CurrentPageParameters["SurveyId"];
                    var goToAddressParameters = new JObject
                                                {
                                                    { "SurveyId", surveyId },
                                                    { "SamplingPointId", _contextProvider.CurrentPageParameters["SamplingPointId"] },
                                                    { "GoToAddressList", true }
                                                };
                    _navigationProvider.GoToUrl(ScreensUrls.SamplingPointPage, goToAddressParameters, surveyId);
                }
                else
                {
                    // Any URL not matched by the checks above asks the user whether to exit the
                    // application.
                    _dialogPlugin.ShowExitApplicationDialog();
                }
            }
        }

        #endregion Public methods
    }
}
