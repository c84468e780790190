namespace Nfield.Capi.Client.Core.Commands
{
    using TordeRia;
    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Localization;
    using Nfield.Capi.Client.Core.Providers;
    using Nfield.Capi.Client.Core.UI;

    /// <summary>
    /// Checks that a synchronization address is configured and, if not, sends the interviewer to
    /// the settings screen.
    /// </summary>
    [CommandDefinition("CheckConfiguration")]
    public class CheckConfigurationCommand : CommandBase
    {
        public override System.Type ParameterType { get { return null; } }

        private readonly IUIProvider _uiProvider;
        private readonly ILocalizer _localizer;
        private readonly IApplicationSettings _settings;
        private readonly IApplicationSettingsUI _applicationSettingsUI;

        public CheckConfigurationCommand(IUIProvider uiProvider, ILocalizer localizer, IApplicationSettings settings, IApplicationSettingsUI applicationSettingsUI)
        {
            Ensure.ArgumentNotNull(uiProvider, "uiProvider");
            Ensure.ArgumentNotNull(localizer, "localizer");
            Ensure.ArgumentNotNull(settings, "settings");
            Ensure.ArgumentNotNull(applicationSettingsUI, "applicationSettingsUI");

            this._uiProvider = uiProvider;
            this._localizer = localizer;
            this._settings = settings;
            this._applicationSettingsUI = applicationSettingsUI;
        }

        public override void Execute(CommandParameterBase parameter, System.Action<CommandResult> onComplete)
        {
            // Only a null address triggers the dialog; an address that is set but wrong is not
            // checked here. Without the dialog the command completes at once.
            if (this._settings.SynchronizationUri == null)
            {
                this._uiProvider.ShowInfoDialog(string.Empty, this._localizer.GetLocalizedString("dialogs.no-api-url"), this._localizer.GetLocalizedString("buttons.ok"), () =>
                    {
                        // Settings open only after the interviewer confirms the dialog, not
                        // straight away, and the command completes then.
                        this._applicationSettingsUI.Show();
                        onComplete(CommandResult.Ok);
                    });
            }
            else
            {
                onComplete(CommandResult.Ok);
            }
        }
    }
}
