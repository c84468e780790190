/*
 * User row for a login on a domain. The context keys it by DomainId and makes the names, URL,
 * interviewer id, hash and salt required.
 */
using System;

namespace Nfield.Capi.Client.Core.MasterDatabase.Models
{
    public class User
    {
        public string DomainId { get; set; }

        public string DomainName { get; set; }

        public string SynchronizationUrl { get; set; }

        public string UserName { get; set; }

        public string InterviewerId { get; set; }

        public string Hash { get; set; }

        public string Salt { get; set; }

        /// <summary>
        /// Vault and SigningVault have no required rule in the context, so they may be null.
        /// </summary>
        public string Vault { get; set; }

        public string SigningVault { get; set; }

        public DateTime LastLogOn { get; set; }

        public bool NeedsServerAuthentication { get; set; }

        public bool IsSupervisor { get; set; }
    }
}
