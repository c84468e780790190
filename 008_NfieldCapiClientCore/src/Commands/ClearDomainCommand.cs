/*
 * Removes a domain from the device. If the domain is known, it removes the domain's user entry,
 * deletes the domain's database file and drops the domain from the database registry. The file is
 * deleted while a user for that domain is impersonated, because the path comes from the registry's
 * CurrentDomainDatabase. Ok is reported whether or not the domain existed.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using System.IO;
    using ClientData;
    using CommandParameters;
    using DataAccess;
    using Infrastructure;
    using TordeRia.Logging;
    using TordeRia;
    using Repositories;
    using Serilog;

    [CommandDefinition("ClearDomain")]
    public class ClearDomainCommand : CommandBase<ClearDomainCommandParameter>
    {
        #region Attributes

        private readonly IDomainsRepository _domainsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IDatabaseRegistry _databaseRegistry;
        private readonly ILogger _log;

        #endregion Attributes

        #region Constructor

        /// <summary>
        /// Only the logger is checked for null; the other dependencies are stored as given.
        /// </summary>
        public ClearDomainCommand(IDomainsRepository domainsRepository, IUsersRepository usersRepository, IDatabaseRegistry databaseRegistry, ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");

            _domainsRepository = domainsRepository;
            _usersRepository = usersRepository;
            _databaseRegistry = databaseRegistry;
            _log = log.ForContext(GetType());
        }

        #endregion Constructor

        #region Public methods

        protected override void Execute(ClearDomainCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            var domainId = parameter.DomainId;

            // An unknown domain id skips all removal but still reaches the Ok callback below.
            if (DomainExists(domainId))
            {
                _log.WithCustomProperty("DomainId", domainId).Warning("Clearing entire domain database");
                // The user entry is removed before the database, with both keyed by the same
                // domain id.
                RemoveInterviewerFromDomain(domainId);
                ClearDomainDatabase(domainId);
            }

            onComplete.Invoke(CommandResult.Ok);
        }

        #endregion Public methods

        #region Private methods

        private bool DomainExists(string domainId)
        {
            return _domainsRepository.FindDomain(domainId) != null;
        }

        private void RemoveInterviewerFromDomain(string domainId)
        {
            _usersRepository.RemoveUser(domainId);
        }

        /// <summary>
        /// Builds a CurrentUser holding only the domain id, so the impersonation scope is set for
        /// that domain.
        /// </summary>
        private void ClearDomainDatabase(string domainId)
        {
            var user = new CurrentUser
                       {
                           DomainId = domainId
                       };

            // The file deletion runs inside the impersonation scope. The scope is disposed when
            // the using block ends, even if deletion throws.
            using (new UserImpersonator(user))
            {
                this.RemoveDomainDatabaseForCurrentUser();
            }

            // Removed from the registry only after the file deletion has returned; if File.Delete
            // throws, the registry entry stays.
            _databaseRegistry.RemoveDomain(domainId);
        }

        #endregion Private methods

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.GC.Collect")]
        private void RemoveDomainDatabaseForCurrentUser()
        {
            // We need to close all the open connections if we want to delete the file
            GC.Collect();
            // The path is read from the registry's current domain database while the impersonation
            // is active.
            File.Delete(_databaseRegistry.CurrentDomainDatabase.Path);
        }
    }
}
