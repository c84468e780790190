/*
 * Registered as "EditSettings", this parameterless command opens the application settings screen
 * and then reports success.
 */
using System;
using Nfield.Capi.Client.Core.UI;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("EditSettings")]
    public class EditSettingsCommand : CommandWithoutParametersBase
    {
        private readonly IApplicationSettingsUI _applicationSettingsUi;

        public EditSettingsCommand(IApplicationSettingsUI applicationSettingsUi)
        {
            // Rejecting a null UI here lets Execute call Show without its own check.
            Ensure.ArgumentNotNull(applicationSettingsUi, "applicationSettingsUI");

            _applicationSettingsUi = applicationSettingsUi;
        }

        /// <summary>
        /// Only shows the settings screen.
        /// </summary>
        protected override void Execute(Action<CommandResult> onComplete)
        {
            _applicationSettingsUi.Show();
            // Ok is reported once Show returns, with no outcome from the settings screen checked.
            onComplete(CommandResult.Ok);
        }
    }
}
