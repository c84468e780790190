/*
 * Builds the list of feature toggles by reading every public property of NfieldFeatureToggles
 * through reflection, then caches the list. The binding creates one instance per container, so the
 * list is built once per container.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.FeatureToggling
{
    [Binding(typeof(IFeatureTogglesProvider), Behavior = BindingBehavior.SingleInstancePerContainer)]
    public class FeatureTogglesProvider : IFeatureTogglesProvider
    {
        List<FeatureToggle> _featureToggles;
        public IEnumerable<FeatureToggle> FeatureToggles
        {
            get
            {

                if (_featureToggles != null)
                {
                    return _featureToggles;
                }

                var featureTogglePropertyInfo = typeof(NfieldFeatureToggles).GetProperties();

                // GetValue(null) works because the properties are static. Each getter builds a new
                // object, so the cache keeps the same instances across reads.
                _featureToggles = new List<FeatureToggle>(featureTogglePropertyInfo.Select(property => property.GetValue(null) as FeatureToggle));

                return _featureToggles;
            }
        }
    }
}
