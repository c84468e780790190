/*
 * Swaps the static CurrentUser.Current for another user and puts the previous user back on
 * disposal, so a using block limits the swap to its scope. Nested impersonators restore correctly
 * only when they are disposed in the reverse order of their creation.
 */
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    public class UserImpersonator : DisposableObject
    {
        private readonly CurrentUser _userToRestoreAfterImpersonation;

        public UserImpersonator(CurrentUser userToImpersonate)
        {
            _userToRestoreAfterImpersonation = CurrentUser.Current;
            CurrentUser.Current = userToImpersonate;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CurrentUser.Current = _userToRestoreAfterImpersonation;
            }

            base.Dispose(disposing);
        }
    }
}
