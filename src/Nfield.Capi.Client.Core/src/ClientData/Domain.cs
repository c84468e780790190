/*
 * Serializable record of a domain's ids, its optional database version and its enabled features
 * held as one string.
 */
using System;
namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class Domain
    {
        public string DomainId { get; set; }
        public string DatabaseId { get; set; }
        public int? DbVersion { get; set; }
        public string EnabledFeatures { get; set; }
    }
}
