/*
 * Contract for recording sync history entries, listing them, and finding an interviewer's last
 * successful full sync.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISyncHistoryRepository
    {
        IEnumerable<SyncHistory> SyncHistory { get; }

        SyncHistory GetLastSuccessfulFullSync(string interviewerId);

        void StoreData(SyncHistory syncHistory);
    }
}
