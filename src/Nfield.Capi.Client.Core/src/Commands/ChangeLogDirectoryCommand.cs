/*
 * Switches the log directory for the current user's domain by handing the current user's domain id
 * and the logged-in flag from the parameter to the log recycler.
 */
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Logging;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Registered as "ChangeLogDirectory"; internal and sealed, so only this assembly can create
    /// it.
    /// </summary>
    [CommandDefinition("ChangeLogDirectory", false)]
    internal sealed class ChangeLogDirectoryCommand : CommandBase<ChangeLogDirectoryCommandParameters>
    {
        private readonly ILogRecycler _logRecycler;
        private readonly ICurrentUser _currentUser;

        public ChangeLogDirectoryCommand(ILogRecycler logRecycler, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logRecycler, nameof(logRecycler));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _logRecycler = logRecycler;
            _currentUser = currentUser;
        }

        protected override void Execute(ChangeLogDirectoryCommandParameters parameter, System.Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, nameof(parameter));

            // The domain id is read from the current user at execution time, not taken from the
            // parameter.
            _logRecycler.ChangeLogDirectory(_currentUser.DomainId, parameter.IsUserLoggedIn);
        }
    }
}
