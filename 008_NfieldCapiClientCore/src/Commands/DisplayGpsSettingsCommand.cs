/*
 * Asks the GPS settings service to display its settings, then reports Ok. The command takes no
 * parameters and has no error path of its own, so an exception from DisplaySettings propagates out
 * of Execute.
 */
using TordeRia;
using System;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("DisplayGpsSettings")]
    public class DisplayGpsSettingsCommand : CommandWithoutParametersBase
    {
        private readonly IGpsSettings _gpsSettings;

        public DisplayGpsSettingsCommand(IGpsSettings gpsSettings)
        {
            Ensure.ArgumentNotNull(gpsSettings, "gpsSettings");
            _gpsSettings = gpsSettings;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(onComplete, "onComplete");
            _gpsSettings.DisplaySettings();
            onComplete(CommandResult.Ok);
        }
    }
}
