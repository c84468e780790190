/*
 * Calls a state manager method chosen by name at run time, letting a caller change application
 * state through a string.
 */
using TordeRia;
using CommandParameter = Nfield.Capi.Client.Core.CommandParameters.ChangeStateCommandParameter;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("ChangeState", false)]
    public class ChangeStateCommand : CommandBase<CommandParameter>
    {
        private readonly IStateManager _stateManager;

        public ChangeStateCommand(IStateManager stateManager)
        {
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));

            _stateManager = stateManager;
        }

        protected override void Execute(CommandParameter parameter, System.Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, nameof(parameter));
            Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

            // GetMethod looks up a public method by exact name on the state manager's runtime
            // type. Invoke passes no arguments, so only parameterless methods can be called. An
            // overloaded name makes GetMethod throw AmbiguousMatchException.
            var methodInfo = _stateManager.GetType().GetMethod(parameter.MethodName);
            methodInfo.Invoke(_stateManager, null);

            onComplete(CommandResult.Ok);
        }
    }
}
