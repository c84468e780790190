/*
 * A node in a quota tree: each level has an id, a name, an optional target and counts, and may
 * hold further attributes, which in turn hold levels.
 */
using System;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class QuotaLevel
    {
        private string _name;
        public QuotaLevel()
        {
            Attributes = new List<QuotaAttribute>();
        }

        public string Id { get; set; }

        public string Name
        {
            get { return _name; }
            // Trims the name, so " Male " is stored as "Male"; null and empty are stored as given.
            set { _name = string.IsNullOrEmpty(value) ? value : value.Trim(); }
        }

        public int? Target { get; set; }

        public int SuccessfulCount { get; set; }

        public int UnsuccessfulCount { get; set; }

        public bool IsPreselected { get; set; }

        public IEnumerable<QuotaAttribute> Attributes { get; set; }
    }
}
