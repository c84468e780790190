/*
 * Finds the most recent successful full synchronization, first for the current interviewer and, if
 * that finds nothing, by passing null as the interviewer id. Both entry points run the lookup on a
 * thread-pool task. They read the result from the shared _lastSuccessSync field rather than from a
 * return value; each lookup overwrites that field, and callers read it after the lookup ends.
 * Lookup failures are logged and never reach the caller.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Actions
{
  [BindingAttribute(typeof(IGetLastSuccessfulFullSyncAction), Behavior = BindingBehavior.WeakSingleton)]
  public class GetLastSuccessfulFullSyncAction : IGetLastSuccessfulFullSyncAction
  {
    private readonly ILogger _logger;
    private readonly ISyncHistoryRepository _syncHistoryRepository;
    /// <summary>
    /// Starts as an empty SyncHistory, so it is non-null until the first lookup; a lookup that
    /// finds nothing in either query sets it to null, and a failed lookup leaves the previous value
    /// in place.
    /// </summary>
    private SyncHistory _lastSuccessSync = new SyncHistory();

    public GetLastSuccessfulFullSyncAction(ILogger logger,
      ISyncHistoryRepository syncHistoryRepository)
    {
      Ensure.ArgumentNotNull(logger, "logger");
      Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");

      _logger = logger.ForContext(GetType());
      _syncHistoryRepository = syncHistoryRepository;
    }

    public async Task<SyncHistory> ExecuteAsync()
    {
      _logger.Debug("Executing GetSurveysAction");

      // The worker catches everything, so this await never throws; after a failure the method
      // returns whatever the field held before.
      await Task.Run(() =>
      {
        GetLastSuccessfulFullSync();
      });

      return _lastSuccessSync;
    }

    /// <summary>
    /// Returns immediately; the result arrives later through callback, on a thread-pool thread.
    /// </summary>
    public void ExecuteAsync(Action<SyncHistory> callback)
    {
      _logger.Debug("Executing GetSurveysAction");

      Task.Run(() =>
      {
        GetLastSuccessfulFullSync(callback);
      });
    }

    private void GetLastSuccessfulFullSync(Action<SyncHistory> callback = null)
    {
      try
      {
        // If CurrentUser.Current is null, the first call already passes null and the fallback
        // repeats the same query.
        _lastSuccessSync = _syncHistoryRepository.GetLastSuccessfulFullSync(CurrentUser.Current?.InterviewerId) ??
                           _syncHistoryRepository.GetLastSuccessfulFullSync(null);

        _logger.Debug($"GetLastSuccessfulFullSync - LastSuccessSync: {JsonConvert.SerializeObject(_lastSuccessSync)}");
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "GetLastSuccessfulFullSync exception");
      }
      finally
      {
        // The finally block runs after both success and a logged failure, so a supplied callback
        // always receives a value, which may be stale or null.
        callback?.Invoke(_lastSuccessSync);
      }
    }
  }
}
