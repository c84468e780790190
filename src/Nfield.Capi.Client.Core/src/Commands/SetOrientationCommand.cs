/*
 * Asks the orientation provider to apply the orientation currently required and then completes
 * with an OK status. There is no try/catch, so an exception from the provider propagates to the
 * caller.
 */
using System;
using TordeRia;
using Nfield.Capi.Client.Core.Interviewing;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("SetOrientation")]
	public class SetOrientationCommand : CommandWithoutParametersBase
	{
		private readonly ICapiOrientationProvider _orientationProvider;

		public SetOrientationCommand(ICapiOrientationProvider orientationProvider)
		{
			Ensure.ArgumentNotNull(orientationProvider, nameof(orientationProvider));

			_orientationProvider = orientationProvider;
		}

		protected override void Execute(Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(onComplete, nameof(onComplete));
			
			_orientationProvider.ApplyRequiredOrientation();
			onComplete(new CommandResult(CommandStatus.OkStatus));
		}
	}
}
