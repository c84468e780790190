/*
 * Passes the requested screen orientation and its immediate flag straight to the orientation
 * provider.
 */
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Interviewing;

using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SetScreenOrientation")]
    internal sealed class SetScreenOrientationCmdlet : CmdletBase<SetScreenOrientationParameters>
    {
        private readonly ICapiOrientationProvider _orientationProvider;

        public SetScreenOrientationCmdlet(ICapiOrientationProvider orientationProvider)
        {
            Ensure.ArgumentNotNull(orientationProvider, nameof(orientationProvider));

            _orientationProvider = orientationProvider;
        }

        protected override void Execute(SetScreenOrientationParameters parameters)
        {
            // Both values reach the provider unchanged; how Immediate is applied is decided there.
            _orientationProvider.SetRequiredOrientation(parameters.Orientation, parameters.Immediate);
        }
    }
}
