/*
 * Data holder for one toggle's name, description, category and development-only flag.
 */
namespace TordeRia.Nfield.FeatureToggling
{
    public class FeatureToggle
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public bool IsDevFeature { get; set; }
    }
}
