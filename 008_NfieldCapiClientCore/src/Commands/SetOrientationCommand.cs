/*
 * Takes no parameters. It asks the orientation provider to apply whatever orientation is currently
 * required and then reports Ok.
 */
using System;

using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("SetOrientation")]
    public class SetOrientationCommand : CommandWithoutParametersBase
    {
        private readonly IOrientationProvider _orientationProvider;

        /// <summary>
        /// The orientation provider is the only dependency; it decides which orientation is
        /// required.
        /// </summary>
        public SetOrientationCommand(IOrientationProvider orientationProvider)
        {
	        Ensure.ArgumentNotNull(orientationProvider, "orientationProvider");
            _orientationProvider = orientationProvider;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
	        Ensure.ArgumentNotNull(onComplete, "onComplete");

            // Call orientation provider
            _orientationProvider.ApplyRequiredOrientation();

            // Return result
            onComplete(new CommandResult(CommandStatus.OkStatus));
        }
    }
}
