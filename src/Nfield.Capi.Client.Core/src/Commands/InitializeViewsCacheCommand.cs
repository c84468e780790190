/*
 * Asynchronously asks the cmdlet invoker to initialise the interviews cache, passing the
 * cancellation token through. The completion callback is marked unused and never invoked here. The
 * await uses ConfigureAwait(false), so execution does not resume on the caller's context.
 */
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using TordeRia;
using System.Threading;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("InitializeViewsCache", runAsync: true)]
	public class InitializeViewsCacheCommand : CommandWithoutParametersBaseAsync
	{
		private readonly ICmdletInvoker _cmdletInvoker;

		public InitializeViewsCacheCommand(ICmdletInvoker cmdletInvoker)
		{
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
			_cmdletInvoker = cmdletInvoker;
		}

		protected override async Task ExecuteAsync(System.Action<CommandResult> onComplete, CancellationToken cancellationToken)
		{
			Unused.Parameter(onComplete);

			await _cmdletInvoker.InitializeInterviewsCacheAsync(cancellationToken).ConfigureAwait(false);
		}
	}
}
