/*
 * Describes a downloadable template with its themes, where each theme points back to its template.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;


namespace Nfield.Capi.Client.Core.ClientData
{
  public class TemplateInfo
  {
    /// <summary>
    /// Reads CurrentUser.Current.DomainId, so creating a template, deserialization included, fails
    /// while no current user is set; ContentMD5 starts as "unknown".
    /// </summary>
    public TemplateInfo()
    {
      DomainId = CurrentUser.Current.DomainId;
      ContentMD5 = "unknown";

      Themes = new List<ThemeInfo>();
    }

    public string DomainId { get; set; }
    public string TemplateId { get; set; }
    public string TemplateName { get; set; }
    public string ContentMD5 { get; set; }

    public long FileSize { get; set; }
    public bool HasTemplateChanged { get; set; }

    public ICollection<ThemeInfo> Themes { get; private set; }
    [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
    public string SharedAccessUrl { get; set; }

    /// <summary>
    /// Sets each theme's Template back to this object after deserialization, because
    /// ThemeInfo.Template is excluded from JSON.
    /// </summary>
    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
      foreach (var theme in Themes)
      {
        theme.Template = this;
      }
    }
  }
}
