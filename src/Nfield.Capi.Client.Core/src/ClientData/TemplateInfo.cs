/*
 * Extends the service's template and theme records with local state: the owning domain, new and
 * changed flags, and a link from each theme back to its template. ContentMD5 starts as "unknown"
 * in both. The theme's Template link is left out of JSON, so after deserialising, OnDeserialized
 * walks Themes and points each theme back at this template.
 */
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nfield.Capi.Client.Core.ClientData
{
    public class TemplateInfo : TordeRia.Nfield.Capi.Interviewing.Service.Client.TemplateInfo
    {
        public TemplateInfo(string domainId)
        {
            DomainId = domainId;
            ContentMD5 = "unknown";
        }

        public string DomainId { get; private set; }

        public bool IsNewTemplate { get; set; }
        public bool HasTemplateChanged { get; set; }
        public ICollection<ThemeInfo> Themes { get; internal set; } = new List<ThemeInfo>();

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (ThemeInfo theme in Themes)
                theme.Template = this;
        }
    }

    public class ThemeInfo : TordeRia.Nfield.Capi.Interviewing.Service.Client.ThemeInfo
    {
        public ThemeInfo()
        {
            ContentMD5 = "unknown";
        }

        [JsonIgnore]
        public TemplateInfo Template { get; set; }

        public bool HasThemeChanged { get; set; }
    }
}
