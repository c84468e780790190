/*
 * One node of the quota tree: an id and name, an optional target and counts, and child attributes
 * that each hold further levels. Nullable numbers are left out of the JSON when they are null.
 * AttributesAsInterface returns a copy, so structural changes must go through Attributes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;

namespace TordeRia.Nfield.Quota
{
    public class QuotaLevel : IQuotaLevel
    {
        public QuotaLevel()
        {
        }

        /// <summary>
        /// Passing true gives the node the root id that QuotaJson and QuotaTraverser check for.
        /// Passing false leaves Id and Name null, the same as the parameterless constructor.
        /// </summary>
        public QuotaLevel(bool isRootLevel)
        {
            if (isRootLevel)
            {
                Id = QuotaJson.RootLevelId;
                Name = QuotaJson.RootLevelName;
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [JsonProperty("attributes")]
        public ICollection<QuotaAttribute> Attributes { get; set; } = new Collection<QuotaAttribute>();

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("target", NullValueHandling = NullValueHandling.Ignore)]
        public int? Target { get; set; }

        [JsonProperty("successfulCount", NullValueHandling = NullValueHandling.Ignore)]
        public int? SuccessfulCount { get; set; }  //do not rename due to server interaction.

        /// <summary>
        /// QuotaTraverser sets this to true on each level a sample record matches.
        /// </summary>
        [JsonProperty("quotaCounted", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsQuotaCounted { get; set; }  //do not rename due to server interaction.

        /// <summary>
        /// Not serialized, so its value is lost in a JSON round trip.
        /// </summary>
        [JsonIgnore]
        public int MinimumRequiredFilling { get; set; }

        [JsonIgnore]
        public ICollection<IQuotaAttribute> AttributesAsInterface
        {
            get
            {
                return Attributes.Cast<IQuotaAttribute>().ToList();
            }
        }
    }
}
