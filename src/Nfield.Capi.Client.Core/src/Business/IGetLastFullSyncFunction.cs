using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Returns the last full sync, the last successful one when asked.
    /// </summary>
    public interface IGetLastFullSyncFunction : IFunction<bool, SyncHistory>
    {
    }
}
