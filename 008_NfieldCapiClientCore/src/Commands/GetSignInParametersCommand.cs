/*
 * Supplies the user data for the sign-in screen. While someone is signed in, CurrentUser.Current
 * is returned as is. Otherwise a new CurrentUser is built from the domain and user name of the
 * last signed-in user in the repository.
 */
using System;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetSignInParameters")]
    public class GetSignInParametersCommand : CommandWithoutParametersBase
    {
        private readonly IUsersRepository _usersRepository;

        public GetSignInParametersCommand(
            IUsersRepository usersRepository
            )
        {
            _usersRepository = usersRepository;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(onComplete, "onComplete");
            CommandResult<CurrentUser> commandResult;
            if (CurrentUser.Current == null)
            {
                var lastSignedInUser = _usersRepository.LastSignedInUser;
                // When no user has signed in before, both fields become empty strings rather than
                // null.
                var domainName = lastSignedInUser != null ? lastSignedInUser.DomainName : string.Empty;
                var userName = lastSignedInUser != null ? lastSignedInUser.UserName : string.Empty;
                commandResult = new CommandResult<CurrentUser>(new CurrentUser { DomainName = domainName, UserName = userName });
            }
            else
            {
                commandResult = new CommandResult<CurrentUser>(CurrentUser.Current);
            }

            onComplete(commandResult);
        }
    }
}
