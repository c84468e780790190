/*
 * A quota attribute with its name, an optional-selection flag, a variable name and its levels,
 * which start as an empty list rather than null.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.ClientData
{
    public class QuotaAttribute
    {
        public QuotaAttribute()
        {
            Levels = new List<QuotaLevel>();
        }

        public string Name { get; set; }
        public bool IsSelectionOptional { get; set; }
        public IEnumerable<QuotaLevel> Levels { get; set; }
        public string OdinVariable { get; set; }
    }
}
