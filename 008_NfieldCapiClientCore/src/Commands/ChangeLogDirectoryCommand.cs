/*
 * Asks the log recycler to switch the log directory, passing the current user's domain id and
 * whether a user is logged in.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using ClientData;
    using CommandParameters;
    using Logging;
    using TordeRia;

    [CommandDefinition("ChangeLogDirectory")]
    internal sealed class ChangeLogDirectoryCommand : CommandBase<ChangeLogDirectoryCommandParameters>
    {
        private readonly ILogRecycler _logRecycler;

        public ChangeLogDirectoryCommand(ILogRecycler logRecycler)
        {
            Ensure.ArgumentNotNull(logRecycler, "logRecycler");

            _logRecycler = logRecycler;
        }

        protected override void Execute(ChangeLogDirectoryCommandParameters parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");

            // When CurrentUser.Current is null, the ?. operator passes null as the domain id
            // instead of throwing.
            _logRecycler.ChangeLogDirectory(CurrentUser.Current?.DomainId, parameter.IsUserLoggedIn);
        }
    }
}
