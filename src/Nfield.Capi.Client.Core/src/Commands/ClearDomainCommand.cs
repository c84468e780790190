/*
 * Wipes the local data of one domain when that domain is known. The user stored under the domain
 * id is removed and the domain's template folder is deleted. The domain database file is then
 * deleted inside an impersonation scope for the domain, and the domain is removed from the
 * database registry. An unknown domain id leaves everything untouched, and Ok is reported either
 * way.
 */
using System;
using System.IO;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Registered as "ClearDomain".
    /// </summary>
    [CommandDefinition("ClearDomain", false)]
    public class ClearDomainCommand : CommandBase<ClearDomainCommandParameter>
    {
        private readonly IDomainsRepository _domainsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IDatabaseRegistry _databaseRegistry;
        private readonly IPathProvider _pathProvider;
        private readonly IFileAccess _fileAccess;
        private readonly ILogger _log;
        private readonly ICurrentUser _currentUser;

        public ClearDomainCommand(IDomainsRepository domainsRepository, IUsersRepository usersRepository, IDatabaseRegistry databaseRegistry, IPathProvider pathProvider, IFileAccess fileAccess, ILogger log, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(domainsRepository, nameof(domainsRepository));
            Ensure.ArgumentNotNull(usersRepository, nameof(usersRepository));
            Ensure.ArgumentNotNull(databaseRegistry, nameof(databaseRegistry));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _domainsRepository = domainsRepository;
            _usersRepository = usersRepository;
            _databaseRegistry = databaseRegistry;
            _pathProvider = pathProvider;
            _fileAccess = fileAccess;
            _log = log.ForContext(GetType());
            _currentUser = currentUser;
        }

        protected override void Execute(ClearDomainCommandParameter parameter, System.Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, nameof(parameter));
            Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

            var domainId = parameter.DomainId;

            // Only a domain that the domains repository can find is cleared; otherwise the command
            // goes straight to reporting Ok.
            if (DomainExists(domainId))
            {
                // A warning carrying the domain id is logged before any data is removed.
                _log.WithCustomProperty("domainId", domainId).Warning("Clearing entire domain database");
                // The steps run in this order: user, templates, then database. An exception in one
                // step stops the remaining ones and skips onComplete.
                RemoveInterviewerFromDomain(domainId);
                RemoveTemplatesFromDomain(domainId);
                ClearDomainDatabase(domainId);
            }

            onComplete(CommandResult.Ok);
        }

        private bool DomainExists(string domainId)
        {
            return _domainsRepository.FindDomain(domainId) != null;
        }

        private void RemoveInterviewerFromDomain(string domainId)
        {
            // The user is removed by passing the domain id as its key.
            _usersRepository.RemoveUser(domainId);
        }

        private void RemoveTemplatesFromDomain(string domainId)
        {
            _fileAccess.TryDeleteFolder(_pathProvider.TemplateDomainRootPath(domainId));
        }

        private void ClearDomainDatabase(string domainId)
        {
            // The database path is read inside the UserImpersonator scope for this domain and the
            // current user, so CurrentDomainDatabase is resolved while that scope is active. The
            // registry entry is removed only after the scope is disposed.
            using (new UserImpersonator(domainId, _currentUser))
            {
                RemoveDomainDatabaseForCurrentUser();
            }

            _databaseRegistry.RemoveDomain(domainId);
        }

        private void RemoveDomainDatabaseForCurrentUser()
        {
            // A full garbage collection runs before the delete. File.Delete does not throw for a
            // missing file but throws IOException while the file is still in use.
            GC.Collect();
            File.Delete(_databaseRegistry.CurrentDomainDatabase.Path);
        }
    }
}
