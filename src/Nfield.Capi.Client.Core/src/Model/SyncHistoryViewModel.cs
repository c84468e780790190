/*
 * Turns a SyncHistory record into display values for the last-sync panels.
 */
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia;
using TordeRia.Nfield;
using System;
using System.Globalization;
using SyncType = TordeRia.Nfield.Capi.Interviewing.Service.Client.SyncType;

namespace Nfield.Capi.Client.Core.Model
{
    public class SyncHistoryViewModel
    {
        /// <summary>
        /// The parameterless constructor leaves all values at their defaults, for callers that fill
        /// them by hand.
        /// </summary>
        public SyncHistoryViewModel()
        {
        }

        public SyncHistoryViewModel(SyncHistory syncHistory)
        {
            Ensure.ArgumentNotNull(syncHistory, nameof(syncHistory));

            // The date is formatted in local time with the current culture's day and month names.
            // The time below uses a 12-hour clock with invariant AM/PM.
            LastSynchronizationDate =
                syncHistory.LastSynchronization.ToLocalTime()
                    .ToString("dddd d MMMM yyyy", CultureInfo.CurrentCulture);
            LastSynchronizationTime =
                syncHistory.LastSynchronization.ToLocalTime().ToString("hh:mm tt", CultureInfo.InvariantCulture);
            SyncResult = syncHistory.SyncResult;
            // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            TimeAgo = (int)Math.Round(syncHistory.TimeAgo);
            SyncType = syncHistory.SyncType;
        }

        public SyncResultCode SyncResult { get; set; }
        public string LastSynchronizationDate { get; set; }
        public string LastSynchronizationTime { get; set; }
        public int TimeAgo { get; set; }
        public SyncType SyncType { get; set; }
    }
}
