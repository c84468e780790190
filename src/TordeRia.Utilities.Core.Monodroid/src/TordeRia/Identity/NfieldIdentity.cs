/*
 * Reads user and domain identifiers as claims from the principal on the current thread, and
 * installs a GenericPrincipal built around this identity with optional roles. Every read goes
 * through ClaimValue, which yields an empty string instead of null when there is no authenticated
 * claims identity or no matching claim. The identity counts as authenticated only when it carries
 * a non-empty DomainId claim, so a principal installed without a domain reads back empty user and
 * domain ids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;

namespace TordeRia.Identity
{
    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2229:ImplementSerializationConstructors", Justification = "We do not really serialize this class")]
    public partial class NfieldIdentity : ClaimsIdentity
    {
        private static string ClaimValue(string claimType)
        {
            var claimsIdentity = Thread.CurrentPrincipal.Identity as ClaimsIdentity;
            if (claimsIdentity == null || !claimsIdentity.IsAuthenticated)
            {
                return string.Empty;
            }

            var claim = claimsIdentity.FindFirst(claimType);
            return claim?.Value ?? string.Empty;
        }

        public static string UserId
        {
            get { return ClaimValue("UserId"); }
        }

        public static string DomainId
        {
            get { return ClaimValue("DomainId"); }
        }

        public static void InitializeCurrentPrincipal(string domainId, string userId, IEnumerable<string> roles)
        {
            // roles is enumerated here, so a null sequence throws before the thread's principal is
            // replaced.
            Thread.CurrentPrincipal = new GenericPrincipal(new NfieldIdentity(domainId, userId), roles.ToArray());
        }

        public static void InitializeCurrentPrincipal(string domainId, string userId)
        {
            InitializeCurrentPrincipal(domainId, userId, new string[0]);
        }

        public override bool IsAuthenticated
        {
            get { return !string.IsNullOrEmpty(FindFirst("DomainId")?.Value); }
        }

        public static void InitializeCurrentPrincipal(string domainId)
        {
            InitializeCurrentPrincipal(domainId, string.Empty, new string[0]);
        }
    }
}
