using Nfield.Capi.Client.Core.Business.Models;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Synchronizes with the server.
    /// </summary>
    public interface ISyncFunction : IFunctionAsync<SyncParameters, SyncResult>
    {
    }
}
