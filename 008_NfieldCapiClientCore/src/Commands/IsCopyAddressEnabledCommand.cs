/*
 * Reports whether addresses should be copied by wrapping the application setting ShouldCopyAddress
 * in a bool CommandResult. The setting is read on each execution, so a change to it shows up on
 * the next call.
 */
using System;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("IsCopyAddressEnabled")]
    public class IsCopyAddressEnabledCommand : CommandWithoutParametersBase
    {
        private readonly IApplicationSettings _applicationSettings;

        public IsCopyAddressEnabledCommand(IApplicationSettings applicationSettings )
        {
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");
            _applicationSettings = applicationSettings;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(onComplete, "onComplete");
            onComplete(new CommandResult<bool>(_applicationSettings.ShouldCopyAddress));
        }

    }
}
