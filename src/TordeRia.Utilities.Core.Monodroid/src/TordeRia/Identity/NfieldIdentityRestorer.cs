/*
 * Snapshots the current thread's DomainId and UserId when constructed; Restore later reinstalls a
 * principal with those ids on the calling thread, without any roles.
 */
namespace TordeRia.Identity
{
    public class NfieldIdentityRestorer
    {
        private readonly string _storedDomainId;
        private readonly string _storedUserId;

        public NfieldIdentityRestorer()
        {
            _storedDomainId = NfieldIdentity.DomainId;
            _storedUserId = NfieldIdentity.UserId;
        }

        public void Restore()
        {
            NfieldIdentity.InitializeCurrentPrincipal(_storedDomainId, _storedUserId);
        }
    }
}
