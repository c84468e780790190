/*
 * Returns the current page parameters held by the context provider as a JSON object in a
 * CommandResult. There is no error handling, so an exception from the provider propagates out of
 * Execute.
 */
using Nfield.Capi.Client.Core.Providers;
using Newtonsoft.Json.Linq;
using TordeRia;
using System;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetLastPageParameters")]
    public class GetLastPageParametersCommand : CommandWithoutParametersBase
    {
        private readonly IContextProvider _contextProvider;

        public GetLastPageParametersCommand(IContextProvider contextProvider)
        {
            Ensure.ArgumentNotNull(contextProvider, "contextProvider");
            _contextProvider = contextProvider;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(onComplete, "onComplete");
            // The provider's value is wrapped without a null check.
            onComplete(new CommandResult<JObject>(_contextProvider.CurrentPageParameters));
        }
    }
}
