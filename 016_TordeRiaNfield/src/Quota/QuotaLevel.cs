/*
 * Models one quota level serialized with Newtonsoft.Json under the quota JSON property names. The
 * root constructor fills in the fixed root id and name, and nullable fields are left out of the
 * output when unset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace TordeRia.Nfield.Quota {
  public class QuotaLevel : IQuotaLevel {
    public QuotaLevel() {
    }

    public QuotaLevel(bool isRootLevel) {
      if (isRootLevel) {
        Id = QuotaJson.RootLevelId;
        Name = QuotaJson.RootLevelName;
      }
    }

    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("target", NullValueHandling = NullValueHandling.Ignore)]
    public int? Target { get; set; }

    [JsonProperty("successfulCount", NullValueHandling = NullValueHandling.Ignore)]
    public int? SuccessfulCount { get; set; }

    [JsonProperty("attributes")]
    public ICollection<QuotaAttribute> Attributes { get; set; } = new Collection<QuotaAttribute>();

    [JsonProperty("quotaCounted", NullValueHandling = NullValueHandling.Ignore)]
    public bool? IsQuotaCounted { get; set; }

    /// <summary>
    /// Excluded from JSON, so serialization never writes or reads it.
    /// </summary>
    [JsonIgnore]
    public int MinimumRequiredFilling { get; set; }

    public ICollection<IQuotaAttribute> GetAttributesAsInterface() {
      return Attributes.Cast<IQuotaAttribute>().ToList();
    }
  }
}
