/*
 * Fetches the list of enabled feature toggles from the server and stores it on the current user's
 * domain when it differs from what is saved. The list is joined into one comma-separated string
 * and compared with the domain's EnabledFeatures; on a difference the domain is updated and the
 * toggle service cache cleared. The returned bool tells whether anything was stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UpdateEnabledFeatures")]
    internal sealed class UpdateFeatureTogglesCmdlet : CmdletWithResultBaseAsync<bool>
    {
        private readonly ILogger _log;
        private readonly IFeatureTogglesClient _featureTogglesClient;
        private readonly IDomainsRepository _domainsRepository;
        private readonly IFeatureToggleService _featureToggleService;
        private readonly ICurrentUser _currentUser;

        public UpdateFeatureTogglesCmdlet(
            ILogger log,
            IFeatureTogglesClient featureTogglesClient,
            IDomainsRepository domainsRepository,
            IFeatureToggleService featureToggleService,
            ICurrentUser currentUser)
        {
            log.ArgumentNotNull(nameof(log));
            featureTogglesClient.ArgumentNotNull(nameof(featureTogglesClient));
            domainsRepository.ArgumentNotNull(nameof(domainsRepository));
            featureToggleService.ArgumentNotNull(nameof(featureToggleService));
            currentUser.ArgumentNotNull(nameof(currentUser));

            _log = log.ForContext(GetType());
            _featureTogglesClient = featureTogglesClient;
            _domainsRepository = domainsRepository;
            _featureToggleService = featureToggleService;
            _currentUser = currentUser;
        }

        protected override async Task<bool> ExecuteAsync()
        {
            _log.Debug("Downloading features enabled for toggling");
            // A null reply is treated as no features, so the joined value becomes an empty string.
            var featureTogglesFromServer = await _featureTogglesClient.GetAsync(CancellationToken).ConfigureAwait(false) ?? Array.Empty<string>();
            // E.g. 'A','B' becomes 'A,B'; the comparison below is on this exact string, so the
            // same features in another order ('B,A') count as a change.
            var featuresFromServer = string.Join(",", featureTogglesFromServer);
            var domainId = _currentUser.DomainId;
            var domain = _domainsRepository.FindDomain(domainId);

            // An unknown domain yields false and nothing is written, even if the server returned
            // features.
            var enabledFeaturesChanged = domain != null && domain.EnabledFeatures != featuresFromServer;

            if (enabledFeaturesChanged)
            {
                domain.EnabledFeatures = featuresFromServer;
                _domainsRepository.UpdateDomain(domain);
                // Cleared after the update so cached toggle values from before the change are
                // dropped.
                _featureToggleService.ClearCache();
            }

            return enabledFeaturesChanged;
        }
    }
}
