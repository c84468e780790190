#region Using Directives
using System;
#endregion

namespace TordeRia.Nfield
{
  /// <summary>
  /// Command structure used to disable <see cref="DomainOnlineIntegration"/>
  /// during online integration settings update.
  /// </summary>
  public class DisableDomainOnlineIntegrationRequest
  {
    /// <summary>
    /// Gets or sets that domain that the online integration is disabled for.
    /// </summary>
    public string DomainId { get; set; }

    /// <summary>
    /// Gets or sets time of the update request.
    /// </summary>
    public DateTime CommandTime { get; set; }
  }
}
