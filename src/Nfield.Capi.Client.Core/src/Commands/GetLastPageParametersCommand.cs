/*
 * Returns the current page parameters held by the context provider, unchanged, as a JSON result.
 */
using System;
using TordeRia;
using Nfield.Capi.Client.Core.Providers;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetLastPageParameters", false)]
	public class GetLastPageParametersCommand : CommandWithoutParametersBase
	{
		private readonly IContextProvider _contextProvider;

		public GetLastPageParametersCommand(IContextProvider contextProvider)
		{
			Ensure.ArgumentNotNull(contextProvider, nameof(contextProvider));
			_contextProvider = contextProvider;
		}

		protected override void Execute(Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

			onComplete(new CommandResult<Newtonsoft.Json.Linq.JObject>(_contextProvider.CurrentPageParameters));
		}

		public override string ToString()
		{
			// The page parameters are read when ToString is called, so they may differ from those
			// returned when the command executed.
			return base.ToString() + ", Page: " + _contextProvider.CurrentPageParameters;
		}
	}
}
