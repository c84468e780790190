/*
 * Mutable sync summary: work counts, per-category counts still waiting to sync, and the last
 * sync's time, type and outcome.
 */
using System;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Business.Models
{
    public class SyncInfo
    {
        public int TotalToDo { get; set; }
        public int TotalTarget { get; set; }
        public int ToSyncSuccessful { get; set; }
        public int ToSyncUnsuccessful { get; set; }
        public int ToSyncTestInterviews { get; set; }
        public int ToSyncDroppedOutInterviews { get; set; }
        public bool IsLastSyncSuccessful { get; set; }
        public DateTime? LastSync { get; set; }
        public SyncType LastSyncType { get; set; }
    }
}
