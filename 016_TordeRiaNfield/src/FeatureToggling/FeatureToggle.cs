/*
 * Holds the data of one feature toggle as settable strings and one flag, with no behaviour of its
 * own.
 */
namespace TordeRia.Nfield.FeatureToggling {
  public class FeatureToggle {
    public string Name { get; set; }

    public string Description { get; set; }

    public string Category { get; set; }

    public bool IsDevFeature { get; set; }

    public string RequiredParentFeatureName { get; set; }

    public string ChildSetting { get; set; }

    public string NotifySystem { get; set; }
  }
}
