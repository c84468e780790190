/*
 * Quits the application after clearing the current user's password and supervisor flag. onComplete
 * is never invoked, because the command ends by asking the environment to quit.
 */
using System;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("ExitApplication")]
    public class ExitApplicationCommand : CommandWithoutParametersBase
    {
        private readonly IEnvironmentFuncs _environmentFuncs;
        private readonly ICurrentUser _currentUser;

        public ExitApplicationCommand(IEnvironmentFuncs environmentFuncs, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            _environmentFuncs = environmentFuncs;
            _currentUser = currentUser;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Unused.Parameter(onComplete);

            // Reset the current user state
            _currentUser.Password = null;
            _currentUser.IsSupervisor = false;

            // The user state is reset before this call, so the order matters if more steps are
            // added here.
            _environmentFuncs.QuitApplication();
        }
    }
}
