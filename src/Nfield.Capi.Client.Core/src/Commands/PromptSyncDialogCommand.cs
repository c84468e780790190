/*
 * Command that asks the interviewer how to synchronize the survey shown on the current page. It
 * reads the survey id from the page parameters, opens a three-button vertical dialog, and
 * completes with Ok at once without waiting for a choice. Partial and full sync both navigate to
 * the sync page with parameters naming the survey and the sync type and requesting an automatic
 * start. Cancel does nothing.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using Newtonsoft.Json.Linq;
    using TordeRia;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Localization;
    using Nfield.Capi.Client.Core.Providers;

    [CommandDefinition("PromptSyncDialog")]
    public class PromptSyncDialogCommand : CommandBase
    {
        /// <summary>
        /// Null declares that the command takes no parameter type, and Execute ignores the
        /// parameter it receives.
        /// </summary>
        public override Type ParameterType { get { return null; } }

        private readonly IUIProvider _uiProvider;

        private readonly INavigationProvider _navigationProvider;

        private readonly ILocalizer _localizer;

        public PromptSyncDialogCommand(IUIProvider uiProvider, ILocalizer localizer, INavigationProvider navigationProvider)
        {
            Ensure.ArgumentNotNull(uiProvider, "uiProvider");
            Ensure.ArgumentNotNull(localizer, "localizer");
            Ensure.ArgumentNotNull(navigationProvider, "navigationProvider");

            this._uiProvider = uiProvider;
            this._localizer = localizer;
            this._navigationProvider = navigationProvider;
        }

        public override void Execute(CommandParameterBase parameter, Action<CommandResult> onComplete)
        {
            Unused.Parameter(parameter);
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            // The current page must carry a SurveyId; for a missing key the JObject indexer gives
            // null, and the ToString call then throws.
            var currentSurveyId = this._uiProvider.CurrentPageParameters["SurveyId"].ToString();
            this.ShowSyncOptionsDialog(currentSurveyId);

            // onComplete runs before any button is pressed, so completion says nothing about which
            // sync option was chosen.
            onComplete(CommandResult.Ok);
        }

        public void ShowSyncOptionsDialog(string surveyId)
        {
            // The localized prompt goes in as the title and the message argument is null.
            this._uiProvider.ShowVerticalDialog(
                this._localizer.GetLocalizedString("dialogs.auto-sync-message"),
                null,
                this._localizer.GetLocalizedString("buttons.partial-sync"),
                this._localizer.GetLocalizedString("buttons.survey-sync"),
                this._localizer.GetLocalizedString("buttons.cancel"),
                () => this.StartPartialSync(surveyId),
                () => this.StartSurveySync(surveyId),
                () => { });
        }

        private void StartPartialSync(string surveyId)
        {
            JObject parameters = CreateSyncPageParameters(surveyId, "Partial");

            this._navigationProvider.GoToUrl(ScreensUrls.SyncPage, parameters, surveyId);
        }

        private void StartSurveySync(string surveyId)
        {
            JObject parameters = CreateSyncPageParameters(surveyId, "Full");

            this._navigationProvider.GoToUrl(ScreensUrls.SyncPage, parameters, surveyId);
        }

        /// <summary>
        /// The SyncType strings match the names of the SyncType enum members, for example "Partial"
        /// for Partial = 1; AutoStartSync is set to true for both choices.
        /// </summary>
        private static JObject CreateSyncPageParameters(string surveyId, string syncType)
        {
            var parameters = new JObject();
            parameters["SurveyId"] = surveyId;
            parameters["SyncType"] = syncType;
            parameters["AutoStartSync"] = true;
            return parameters;
        }
    }
}
