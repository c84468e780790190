/*
 * Copies the copy-address preference from the command parameter into the application settings and
 * then reports Ok.
 */
namespace Nfield.Capi.Client.Core.Commands
{    
    using Nfield.Capi.Client.Core.CommandParameters;

    using TordeRia;

    [CommandDefinition("SetCopyAddressPreference")]
    public class SetCopyAddressPreferenceCommand : CommandBase<SetCopyAddressPreferenceCommandParameter>
    {
        private readonly IApplicationSettings _applicationSettings;

        public SetCopyAddressPreferenceCommand(IApplicationSettings applicationSettings)
        {
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");

            _applicationSettings = applicationSettings;
        }

        protected override void Execute(SetCopyAddressPreferenceCommandParameter parameter, System.Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");

            // The value is written straight into the shared application settings, so anything that
            // reads ShouldCopyAddress afterwards sees the new choice.
            _applicationSettings.ShouldCopyAddress = parameter.ShouldCopyAddress;
            // The result is Ok no matter which value was stored; the stored value is not sent
            // back.
            onComplete(CommandResult.Ok);
        }
    }
}
