/*
 * Quits the application for a reboot by running the injected quit action synchronously. The
 * completion callback is marked unused and never invoked.
 */
using TordeRia;
using Nfield.Capi.Client.Core.Business.Actions;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("RebootApplication")]
	public class RebootApplicationCommand : CommandWithoutParametersBase
	{
		private readonly IQuitApplicationForReboot _quitApplicationForReboot;

		public RebootApplicationCommand(IQuitApplicationForReboot quitApplicationForReboot)
		{
			Ensure.ArgumentNotNull(quitApplicationForReboot, nameof(quitApplicationForReboot));

			_quitApplicationForReboot = quitApplicationForReboot;
		}

		protected override void Execute(System.Action<CommandResult> onComplete)
		{
			Unused.Parameter(onComplete);

			_quitApplicationForReboot.Execute();
		}
	}
}
