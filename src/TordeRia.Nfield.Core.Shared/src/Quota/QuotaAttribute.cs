/*
 * One quota attribute: its name, the variable it matches on, and its child levels. It is
 * serialized with the lower-case names that QuotaJson also uses to read raw quota JSON.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;

namespace TordeRia.Nfield.Quota
{
    /// <summary>
    /// The suppression lets the class keep the Attribute suffix even though it is not a .NET
    /// attribute.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "Important for our business logic")]
    public class QuotaAttribute : IQuotaAttribute
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("odinVariable")]
        public string OdinVariable { get; set; }

        /// <summary>
        /// Builds a new list on each read, so adding to it leaves Levels unchanged. JsonIgnore
        /// keeps it out of the JSON.
        /// </summary>
        [JsonIgnore]
        public ICollection<IQuotaLevel> LevelsAsInterface
        {
            get
            {
                return Levels.Cast<IQuotaLevel>().ToList();
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [JsonProperty("levels")]
        public ICollection<QuotaLevel> Levels { get; set; } = new Collection<QuotaLevel>();
    }
}
