/*
 * Exposes the current thread's user and domain ids through IUserAccessor as a singleton binding;
 * each read goes to the thread's principal at call time.
 */
using TordeRia.DependencyInjection;

namespace TordeRia.Identity
{
    [Binding(typeof(IUserAccessor), Behavior = BindingBehavior.Singleton)]
    internal class UserAccessor : IUserAccessor
    {
        #region IUserAccessor Members

        public string UserId
        {
            get { return NfieldIdentity.UserId; }
        }

        public string DomainId
        {
            get { return NfieldIdentity.DomainId; }
        }

        #endregion
    }
}
