/*
 * Serializable local user account: domain, sync server address, user name and interviewer id, a
 * hash and salt, last log-on time, two vault strings, and flags for needing server authentication
 * and for supervisor rights.
 */
using System;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class User
    {
        public string DomainId { get; set; }
        public string DomainName { get; set; }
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
