/*
 * Turns one sync history record into local-time display strings and a whole-number age.
 */
namespace Nfield.Capi.Client.Core.Model
{
    using System;
    using System.Globalization;

    using Nfield.Capi.Client.Core.ClientData;

    using TordeRia;

    public class SyncHistoryViewModel
    {
        public SyncHistoryViewModel(SyncHistory syncHistory)
        {
            Ensure.ArgumentNotNull(syncHistory, "syncHistory");

            // Both strings use the current culture after converting to local time. The date has a
            // day without a leading zero, the full month name and a four-digit year; the time is
            // in 24-hour hours and minutes.
            this.LastSynchronizationDate = syncHistory.LastSynchronization.ToLocalTime().ToString("d MMMM yyyy", CultureInfo.CurrentCulture);
            this.LastSynchronizationTime = syncHistory.LastSynchronization.ToLocalTime().ToString("HH:mm", CultureInfo.CurrentCulture);
            this.Successful = syncHistory.Successful;

            // Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5 becomes 4.
            this.TimeAgo = (int)Math.Round(syncHistory.TimeAgo);
        }

        public bool Successful { get; set; }
        public string LastSynchronizationDate { get; set; }
        public string LastSynchronizationTime { get; set; }

        public int TimeAgo { get; set; }
    }
}
