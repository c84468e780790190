/*
 * Calls a state manager method chosen by name at run time through reflection, then reports Ok.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using CommandParameters;
    using TordeRia;

    [CommandDefinition("ChangeState")]
    public class ChangeStateCommand : CommandBase<ChangeStateCommandParameter>
    {
        #region Attributes

        private readonly IStateManager _stateManager;

        #endregion Attributes

        #region Constructor

        public ChangeStateCommand(IStateManager stateManager)
        {
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            _stateManager = stateManager;
        }

        #endregion Constructor

        #region Public methods

        protected override void Execute(ChangeStateCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            // GetMethod searches the public methods of the manager's runtime type. An unknown name
            // returns null, so the Invoke call then throws NullReferenceException; an overloaded
            // name throws AmbiguousMatchException.
            var methodToCall = _stateManager.GetType().GetMethod(parameter.MethodName);
            // Passing null as the argument list works only for parameterless methods, and any
            // return value is discarded.
            methodToCall.Invoke(_stateManager, null);

            onComplete.Invoke(CommandResult.Ok);
        }

        #endregion Public methods
    }
}
