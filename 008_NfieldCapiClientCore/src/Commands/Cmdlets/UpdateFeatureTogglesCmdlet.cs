/*
 * Fetches the list of enabled feature toggles from the server. When it differs from the value
 * stored on the current user's domain record, it stores the new value. The result tells the caller
 * whether the stored value was changed.
 */
using System.IO;
using TordeRia.Json;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.ClientData;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UpdateEnabledFeatures")]
    internal sealed class UpdateFeatureTogglesCmdlet : CmdletWithResultBase<bool>
    {
        private readonly ILogger _log;
        private readonly IClientSession _clientSession;
        private readonly IJsonConverter _jsonConverter;
        private readonly IDomainsRepository _domainsRepository;

        public UpdateFeatureTogglesCmdlet(ILogger log, IClientSessionProvider clientSessionProvider, 
            IJsonConverter jsonConverter, IDomainsRepository domainsRepository)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(jsonConverter,"jsonConverter");
            Ensure.ArgumentNotNull(domainsRepository, "domainsRepository");

            _log = log.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
            _jsonConverter = jsonConverter;
            _domainsRepository = domainsRepository;
         }

        protected override bool Execute()
        {

            _log.Debug("Downloading features enabled for toggling");

            string enabledFeaturesString;
            // The response body is read in full and parsed as a JSON string array. It is then
            // flattened into one comma-separated string; for example, ["A","B"] becomes "A,B".
            using (var reader = new StreamReader(_clientSession.OpenRead("FeatureToggles", false)))
            {
                var enabledFeaturesJson = reader.ReadToEnd();
                var enabledFeatures = _jsonConverter.DeserializeObject<string[]>(enabledFeaturesJson, true);
                enabledFeaturesString = string.Join(",",enabledFeatures);
            }
            
            var domainId =  CurrentUser.Current.DomainId;
            var domain = _domainsRepository.FindDomain(domainId);
            // The comparison is on the joined string, so the same features in a different order
            // count as a change. If the domain is not found locally, nothing is stored and false
            // is returned.
            bool hasChanged = domain != null && domain.EnabledFeatures != enabledFeaturesString;

            if (hasChanged)
            {
                domain.EnabledFeatures = enabledFeaturesString;
                // Only EnabledFeatures is modified before the whole domain record is written back
                // through the repository.
                _domainsRepository.UpdateDomain(domain);
            }

            return hasChanged;
        }
    }
}
