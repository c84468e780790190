/*
 * Domain row; by Entity Framework convention DomainId is its key, and the context makes DatabaseId
 * required.
 */
namespace Nfield.Capi.Client.Core.MasterDatabase.Models
{
    public class Domain
    {
        public string DomainId { get; set; }

        public string DatabaseId { get; set; }

        public long? DbVersion { get; set; }

        public string EnabledFeatures { get; set; }
    }
}
