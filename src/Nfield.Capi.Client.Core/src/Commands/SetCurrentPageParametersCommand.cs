/*
 * Stores the given parameters on the context provider as the current page's parameters, replacing
 * any previous value, and then completes with OK. Anything reading CurrentPageParameters
 * afterwards sees this value until the next call overwrites it.
 */
using System;
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Providers;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("SetCurrentPageParameters")]
	public class SetCurrentPageParametersCommand : CommandBase<SetCurrentPageParametersCommandParameter>
	{
		#region Fields

		private readonly IContextProvider _contextProvider;

		#endregion
		public SetCurrentPageParametersCommand(IContextProvider contextProvider)
		{
			Ensure.ArgumentNotNull(contextProvider, "contextProvider");

			_contextProvider = contextProvider;
		}

		protected override void Execute(SetCurrentPageParametersCommandParameter parameter, Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(parameter, "parameter");
			Ensure.ArgumentNotNull(onComplete, "onComplete");

			_contextProvider.CurrentPageParameters = parameter.Parameters;
			onComplete(CommandResult.Ok);
		}
	}
}
