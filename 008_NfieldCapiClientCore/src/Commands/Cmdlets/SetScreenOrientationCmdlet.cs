/*
 * Applies a requested screen orientation through the orientation provider; the constructor rejects
 * a null provider.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System.Diagnostics.CodeAnalysis;
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Ensure = TordeRia.Ensure;

    [CmdletDefinition("SetScreenOrientation")]
    internal sealed class SetScreenOrientationCmdlet : CmdletBase<SetScreenOrientationParameters>
    {
        private readonly TordeRia.Nfield.IOrientationProvider _orientationProvider;
        
        public SetScreenOrientationCmdlet(TordeRia.Nfield.IOrientationProvider orientationProvider)
        {
            Ensure.ArgumentNotNull(orientationProvider, "orientationProvider");
            _orientationProvider = orientationProvider;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Parameters are validated in ther base class")]
        protected override void Execute(SetScreenOrientationParameters parameters)
        {
            // Orientation and the Immediate flag are forwarded unchanged, with no validation or
            // mapping in this class.
            _orientationProvider.SetRequiredOrientation(parameters.Orientation, parameters.Immediate);
        }
    }
}
