/*
 * Exposes the current session, with Clear and CancelCurrentSession as separate operations.
 */
using Nfield.Capi.Client.Core.Communication;

namespace Nfield.Capi.Client.Core.Communication
{
    public interface IClientSessionProvider
    {
        IClientSession CurrentSession { get; }

        void Clear();
        void CancelCurrentSession();
    }
}
