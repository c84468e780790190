/*
 * Uploads two of the client's database files to the server, first the current domain's database
 * and then the master database. Each upload handles its own CapiSyncFailedException, so a failure
 * in the first is logged and the second is still tried. Other exception types propagate to the
 * caller.
 */
using TordeRia;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UploadDatabase")]
    internal sealed class UploadDatabaseCmdlet : CmdletBase
    {
        private readonly IClientSession _clientSession;
        private readonly ILogger _log;
        private readonly IDatabaseRegistry _databaseRegistry;
        private readonly IRawInterviewResultRepository _rawInterviewResultRepository;
        private readonly IDomainsRepository _domainsRepository;

        public UploadDatabaseCmdlet(ILogger log, IClientSessionProvider clientSessionProvider, IDatabaseRegistry databaseRegistry, IRawInterviewResultRepository rawInterviewResultRepository, IDomainsRepository domainsRepository)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(databaseRegistry, "database");
            Ensure.ArgumentNotNull(rawInterviewResultRepository, "rawInterviewResultRepository");
            Ensure.ArgumentNotNull(domainsRepository, "domainsRepository");

            _log = log.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
            _databaseRegistry = databaseRegistry;
            _rawInterviewResultRepository = rawInterviewResultRepository;
            _domainsRepository = domainsRepository;
        }

        protected override void Execute()
        {
            UploadDomainDatabase();
            UploadMasterDatabase();
        }

        private void UploadDomainDatabase()
        {

            try
            {
                // When the current domain is found locally, its database id is appended, e.g.
                // 'RawClientDatabase/?id=7'. Otherwise the bare address is used.
                var address = "RawClientDatabase";
                var domain = _domainsRepository.FindDomain(CurrentUser.Current.DomainId);
                if (domain != null)
                {
                    address += "/?id={0}".FormatInvariant(domain.DatabaseId);
                }
                _clientSession.UploadFile(address, _databaseRegistry.CurrentDomainDatabase.Path);
                // The raw interview result log is cleared only after the upload succeeds. If the
                // upload fails with CapiSyncFailedException, the log stays on the device.
                _rawInterviewResultRepository.ClearLog();
              
            }
            catch (CapiSyncFailedException e)
            {
                // The failure is only logged, so Execute carries on to the master database upload.
                _log.Warning("Unable to upload clients database, logs will be kept locally");
                _log.Debug(e, "Exception during database upload");
            }
        }

        private void UploadMasterDatabase()
        {
            try
            {
                var address = "ClientMasterDatabase";
                var domain = _domainsRepository.FindDomain(CurrentUser.Current.DomainId);
                if (domain != null)
                {
                    // The same address rule applies as for the domain database, with
                    // 'ClientMasterDatabase' as the base.
                    address += "/?id={0}".FormatInvariant(domain.DatabaseId);
                }
                _clientSession.UploadFile(address, _databaseRegistry.MasterDatabase.Path);
            }
            catch (CapiSyncFailedException e)
            {
                _log.Warning("Unable to upload client master database");
                _log.Debug(e, "Exception during master database upload");
            }
        }
    }
}
