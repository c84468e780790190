namespace Nfield.Capi.Client.Core.UI
{
    using Nfield.Capi.Client.Core.Commands;
    using Nfield.Capi.Client.Core.Localization;
    using Nfield.Capi.Client.Core.Repositories;

    using TordeRia;
    using TordeRia.DependencyInjection;

    /// <summary>
    /// Provides functionality for the main menu page
    /// </summary>
    [Binding(typeof(IMainMenuUi))]
    public class MainMenuUi : IMainMenuUi
    {
        private readonly IApplicationState _applicationState;
        private readonly ILocalizer _localizer;
        private readonly IApplicationSettingsUI _applicationSettingsUi;
        private readonly ICommandProcessor _commandProcessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainMenuUi"/> class.
        /// </summary>
        /// <param name="applicationState">Holds state of the application</param>
        /// <param name="localizer">Localizes strings</param>
        /// <param name="applicationSettingsUi">Launches Application settings ui</param>
        /// <param name="commandProcessor">Executes commands</param>
        public MainMenuUi(
            IApplicationState applicationState,
            ILocalizer localizer,
            IApplicationSettingsUI applicationSettingsUi,
            ICommandProcessor commandProcessor)
        {
            Ensure.ArgumentNotNull(applicationState, "applicationState");
            Ensure.ArgumentNotNull(localizer, "localizer");
            Ensure.ArgumentNotNull(applicationSettingsUi, "applicationSettingsUi");
            Ensure.ArgumentNotNull(commandProcessor, "commandProcessor");

            this._applicationState = applicationState;
            this._localizer = localizer;
            this._applicationSettingsUi = applicationSettingsUi;
            this._commandProcessor = commandProcessor;
        }

        /// <summary>
        /// Whether or not this application is ready to be continued or be ready to do synchronization
        /// </summary>
        public bool CanExecute
        {
            // Menu actions are allowed only while no sync is running.
            get
            {
                return !this._applicationState.IsSyncing;
            }
        }

        /// <summary>
        ///   Signs out from the app
        /// </summary>
        public void OnSignOutPressed()
        {
            // Sign-out goes through the command processor instead of being done inline.
            this._commandProcessor.ProcessCommandAsync(typeof(SignOutCommand), System.Threading.CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        ///   Goes to settings ui
        /// </summary>
        public void OnSettingsPressed()
        {
            this._applicationSettingsUi.Show();
        }

        /// <summary>
        /// Localizes the text of a button
        /// </summary>
        /// <param name="buttonKey">Localization key of the button text</param>
        /// <returns>Localized text</returns>
        public string LocalizeButtonText(string buttonKey)
        {
            return this._localizer.GetLocalizedString(buttonKey);
        }
    }
}
