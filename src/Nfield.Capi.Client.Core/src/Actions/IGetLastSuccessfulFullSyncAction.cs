using System;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Actions
{
  /// <summary>
  /// Reads the last successful full synchronization of the current user.
  /// </summary>
  public interface IGetLastSuccessfulFullSyncAction
  {
    Task<SyncHistory> ExecuteAsync();

    void ExecuteAsync(Action<SyncHistory> callback);
  }
}
