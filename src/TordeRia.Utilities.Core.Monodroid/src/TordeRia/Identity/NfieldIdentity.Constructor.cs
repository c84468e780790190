using System.Security.Claims;

namespace TordeRia.Identity
{
    public partial class NfieldIdentity
    {
        /// <summary>
        /// Carries the domain and user as the "DomainId" and "UserId" claims read back by the
        /// static accessors.
        /// </summary>
        public NfieldIdentity(string domainId, string userId)
            : base(new[] { new Claim("DomainId", domainId ?? string.Empty), new Claim("UserId", userId ?? string.Empty) }, "Nfield")
        {
        }
    }
}
