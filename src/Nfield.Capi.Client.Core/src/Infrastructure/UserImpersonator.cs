/*
 * Temporarily switches the current user to a given domain. The constructor saves the user's state,
 * resets it and sets DomainId; disposing restores the saved state, so it belongs in a using block.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    using global::Nfield.Capi.Client.Core.ClientData;

    using TordeRia;

    public class UserImpersonator : DisposableObject
    {
        private readonly ICurrentUser _currentUser;

        public UserImpersonator(string domainId, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            Ensure.ArgumentNotNull(domainId, "domainId");
            this._currentUser = currentUser;
            // Backed up before Reset so that the restored state is the one from before
            // impersonation.
            this._currentUser.BackUp();
            this._currentUser.Reset();
            this._currentUser.DomainId = domainId;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._currentUser.Restore();
            }

            base.Dispose(disposing);
        }
    }
}
