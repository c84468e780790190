/*
 * Returns the current user's domain and user name for the sign-in screen, filling them from the
 * last signed-in user when either is unset.
 */
using System;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetSignInParameters", false)]
	public class GetSignInParametersCommand : CommandWithoutParametersBase
	{
		private readonly IUsersRepository _usersRepository;
		private readonly ICurrentUser _currentUser;

		public GetSignInParametersCommand(IUsersRepository usersRepository, ICurrentUser currentUser)
		{
			Ensure.ArgumentNotNull(usersRepository, nameof(usersRepository));
			Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
			
			_usersRepository = usersRepository;
			_currentUser = currentUser;
		}

		protected override void Execute(Action<CommandResult> onComplete)
		{
		    Ensure.ArgumentNotNull(onComplete, nameof(onComplete));
		    
			// If either name is null, both are overwritten, even one that was already set. With no
			// last user, both become empty strings, so later calls find non-null values and skip
			// the repository.
			if (_currentUser.DomainName == null || _currentUser.UserName == null)
			{
				var lastUser = _usersRepository.LastSignedInUser;
				_currentUser.DomainName = lastUser?.DomainName ?? string.Empty;
				_currentUser.UserName = lastUser?.UserName ?? string.Empty;
            }

			var result = new CommandResult<ICurrentUser>(_currentUser);
			
			onComplete(result);
		}
    }
}
