/*
 * Replaces the current page parameters held by the context provider with the ones carried in the
 * command, then reports Ok.
 */
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Providers;

using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("SetCurrentPageParameters")]
    public class SetCurrentPageParametersCommand : CommandBase<SetCurrentPageParametersCommandParameter>
    {
        private readonly IContextProvider _contextProvider;

        public SetCurrentPageParametersCommand(IContextProvider contextProvider)
        {
            Ensure.ArgumentNotNull(contextProvider, "contextProvider");
            _contextProvider = contextProvider;
        }

        protected override void Execute(SetCurrentPageParametersCommandParameter parameter, System.Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            // The whole value is assigned rather than merged, so parameters set for an earlier
            // page are dropped. Any later reader of CurrentPageParameters gets exactly this value.
            _contextProvider.CurrentPageParameters = parameter.Parameters;
            onComplete(CommandResult.Ok);
        }
    }
}
