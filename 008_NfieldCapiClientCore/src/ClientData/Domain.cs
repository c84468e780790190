/*
 * Serializable record of a domain, with its database id, an optional database version and an
 * enabled-features string.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class Domain
  {
    public string DomainId { get; set; }
    public string DatabaseId { get; set; }
    public int? DbVersion {get;set;}
    [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]

    public string EnabledFeatures { get; set; }
  }
}
