/*
 * Exposes the current client session and can clear or cancel it.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    public interface IClientSessionProvider
    {
        IClientSession CurrentSession { get; }
        void Clear();
        void CancelCurrentSession();
    }
}
