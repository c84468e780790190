/*
 * Answers whether a feature is enabled for a domain by checking the domain's EnabledFeatures
 * through the domains repository, caching each answer per domain and feature name. The cache is
 * static, so it is shared by all instances until ClearCache runs.
 */
using System;
using System.Collections.Concurrent;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.FeatureToggling;
using static System.FormattableString;
using static TordeRia.StringExtensions;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(IFeatureToggleService))]
    public class FeatureToggleService : IFeatureToggleService
    {
        private readonly IDomainsRepository _domainsRepository;

        /// <summary>
        /// Because the values are Lazy, the repository lookup runs only when a key's value is first
        /// read, and with default Lazy thread safety it runs once per stored entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<bool>> _featureToggles =
            new ConcurrentDictionary<string, Lazy<bool>>();

        public FeatureToggleService(IDomainsRepository domainsRepository)
        {
            Ensure.ArgumentNotNull(domainsRepository, nameof(domainsRepository));
            _domainsRepository = domainsRepository;
        }

        public bool IsFeatureEnabled(string domainId, FeatureToggle featureToggle)
        {
            Ensure.ArgumentNotNullOrEmptyString(domainId, nameof(domainId));
            Ensure.ArgumentNotNull(featureToggle, nameof(featureToggle));

            var key = GetKey(domainId, featureToggle.Name);

            // GetOrAdd may discard this Lazy if another thread stored one first; since a discarded
            // Lazy is never evaluated, no extra lookup happens.
            var lazyFeature = new Lazy<bool>(() => GetIsFeatureEnabled(domainId, featureToggle));

            return _featureToggles.GetOrAdd(key, _ => lazyFeature).Value;
        }

        public void ClearCache()
        {
            _featureToggles.Clear();
        }

        private bool GetIsFeatureEnabled(string domainId, FeatureToggle featureToggle)
        {
            var domain = _domainsRepository.FindDomain(domainId);
            // A missing domain or feature list yields false, and that false is cached too until
            // ClearCache.
            if (domain == null || domain.EnabledFeatures == null)
            {
                return false;
            }

            return domain.EnabledFeatures.ContainsSubstring(featureToggle.Name);
        }

        private static string GetKey(string domainId, string feature)
        {
            // Example: domain "d1" and feature "X" give the key "d1_X".
            return Invariant($"{domainId}_{feature}");
        }
    }
}
