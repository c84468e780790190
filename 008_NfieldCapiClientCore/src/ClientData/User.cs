/*
 * Serializable stored user record with domain, synchronization Uri, names, interviewer id, hash
 * and salt strings, vault strings, last log-on time and flags.
 */
using System;
using System.Collections.Generic;
using Params = System.Collections.Generic.Dictionary<string, string>;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class User
  {
    public string DomainId { get; set; }
    public string DomainName { get; set; }
    /// <summary>
    /// SynchronizationUrl is a Uri, while the other classes here keep their URLs as strings.
    /// </summary>
    public Uri SynchronizationUrl { get; set; }
    public string UserName { get; set; }
    public string InterviewerId { get; set; }
    public string Hash { get; set; }
    public string Salt { get; set; }
    public DateTime LastLogOn { get; set; }
    public string Vault { get; set; }
    public string SigningVault { get; set; }
    public bool NeedsServerAuthentication { get; set; }
    public bool IsSupervisor { get; set; }
  }
}
