/*
 * Opens the location settings display through the injected location manager and then reports Ok.
 * No parameters are read, and an exception from DisplaySettings would leave Execute before
 * onComplete is called.
 */
using System;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("DisplayGpsSettings")]
    public class DisplayGpsSettingsCommand : CommandWithoutParametersBase
    {
        private readonly ILocationManager _locationManager;

        public DisplayGpsSettingsCommand(ILocationManager locationManager)
        {
            Ensure.ArgumentNotNull(locationManager, "locationManager");
            _locationManager = locationManager;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(onComplete, "onComplete");
            _locationManager.DisplaySettings();
            onComplete(CommandResult.Ok);
        }
    }
}
