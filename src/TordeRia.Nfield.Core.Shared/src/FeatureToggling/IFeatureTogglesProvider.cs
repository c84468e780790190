/*
 * Exposes a read-only sequence of FeatureToggle values for callers to enumerate.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.FeatureToggling
{
    public interface IFeatureTogglesProvider
    {
        IEnumerable<FeatureToggle> FeatureToggles { get; }
    }
}
