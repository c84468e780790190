/*
 * Describes one downloadable theme with an MD5, size, changed flag and access URL.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Nfield.Capi.Client.Core.ClientData
{
  public class ThemeInfo
  {
    public ThemeInfo()
    {
      ContentMD5 = "unknown";
    }
    /// <summary>
    /// JsonIgnore keeps the template-to-theme cycle out of JSON; TemplateInfo.OnDeserialized
    /// restores this link.
    /// </summary>
    [JsonIgnore]
    public TemplateInfo Template { get; set; }

    public string ThemeId { get; set; }
    public string ThemeName { get; set; }
    public string ContentMD5 { get; set; }
    public long FileSize { get; set; }
    public bool HasThemeChanged { get; set; }
    [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
    public string SharedAccessUrl { get; set; }
  }
}
