/*
 * Builds the toggle list on first access by reading each public property of NfieldFeatureToggles
 * through reflection, then returns the cached list on later calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.FeatureToggling {
  [Binding(typeof(IFeatureTogglesProvider), Behavior = BindingBehavior.Singleton)]
  public class FeatureTogglesProvider : IFeatureTogglesProvider {
    public IEnumerable<FeatureToggle> FeatureToggles {
      get {
        if (_featureToggles != null) {
          return _featureToggles;
        }

        PropertyInfo[] properties = typeof(NfieldFeatureToggles).GetProperties();
        // GetValue(null) reads the property without an instance, and any value that is not a
        // FeatureToggle becomes a null entry through as.
        _featureToggles = new List<FeatureToggle>(
          properties.Select(property => property.GetValue(null) as FeatureToggle));

        return _featureToggles;
      }
    }

    private List<FeatureToggle> _featureToggles;
  }
}
