/*
 * Stores SyncHistory entries and returns all of them, or the last successful or unsuccessful full
 * sync for an interviewer.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISyncHistoryRepository
    {
        IEnumerable<SyncHistory> SyncHistory { get; }
        SyncHistory GetLastSuccessfulFullSync(string interviewerId);
        SyncHistory GetLastUnsuccessfulFullSync(string interviewerId);
        void StoreData(SyncHistory syncHistory);
    }
}
