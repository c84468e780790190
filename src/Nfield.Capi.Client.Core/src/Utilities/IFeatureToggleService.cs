/*
 * Checks a feature toggle per domain id; ClearCache drops any cached results.
 */
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IFeatureToggleService
    {
        bool IsFeatureEnabled(string domainId, TordeRia.Nfield.FeatureToggling.FeatureToggle featureToggle);

        void ClearCache();
    }
}
