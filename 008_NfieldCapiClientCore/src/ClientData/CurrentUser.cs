/*
 * Serializable snapshot of the signed-in user, with domain, names, credentials, default template
 * hash and size, keys, sync session id and supervisor flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class CurrentUser
  {
    /// <summary>
    /// Process-wide slot shared by all callers; TemplateInfo's constructor reads DomainId from it,
    /// so it must be set before any TemplateInfo is created.
    /// </summary>
    public static CurrentUser Current { get; set; }
    public string DomainId { get; set; }
    public string DomainName { get; set; }
    public string UserName { get; set; }
    public string InterviewerId { get; set; }
      public string Password { get; set; }
    public string DefaultTemplateHash { get; set; }
    public long DefaultTemplateSize { get; set; }
    public string EncryptionKey { get; set; }
    [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
    public byte[] SigningKey { get; set; }
    public string SyncSessionId { get; set; }
    public bool IsSupervisor { get; set; }
  }
}
