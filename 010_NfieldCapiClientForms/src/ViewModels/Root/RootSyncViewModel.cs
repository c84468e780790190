/*
 * Builds the list of recent synchronisations shown on the root sync page. OnGetFullSyncsAction
 * clears SyncList and adds an entry for the last successful sync and one for the last failed sync
 * through ProcessLastFullSyncResult. It then adds a "not synced" placeholder if nothing was added,
 * or flags the final entry as last. A result code of Ok produces the sync icon, sync type, date
 * and a relative time; any other code produces an error icon with a message looked up in
 * SyncErrorMessages.
 */
namespace Nfield.Capi.Client.Forms.ViewModels.Root
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Model;
    using Nfield.Capi.Client.Forms.Models;
    using Nfield.Capi.Client.Forms.Resources;
    using Nfield.Capi.Client.Forms.ViewModels.DataTemplates;
    using Nfield.Capi.Client.Forms.Views.Root;
    using TordeRia;
    using Serilog;
    using Xamarin.Forms;
    using SyncType = TordeRia.Nfield.SyncType;

    public class RootSyncViewModel : BaseViewModel
    {
        private ObservableCollection<ListItemViewCellModel> _syncList;
        private readonly ILogger _logger;

        public ObservableCollection<ListItemViewCellModel> SyncList
        {
            get => this._syncList;
            private set { this._syncList = value; this.OnPropertyChanged("SyncList"); }
        }

        public RootSyncViewModel(ILogger logger)
        {
            Ensure.ArgumentNotNull(logger, "logger");

            logger.Debug("RootSyncViewModel ctor.");
            // The stored logger is tagged with this type; the debug line before it goes out
            // without that context.
            this._logger = logger.ForContext(this.GetType());

            this.LoadingText = StringResources.root_sync_loading;

            this.SyncList = new ObservableCollection<ListItemViewCellModel>();
        }

        /// <summary>
        /// Any type other than Full, Partial or Auto maps to an empty subtitle.
        /// </summary>
        public static string GetSyncType(SyncType type)
        {
            switch (type)
            {
                case SyncType.Full:
                    return StringResources.root_sync_item_type_full;
                case SyncType.Partial:
                    return StringResources.root_sync_item_type_partial;
                case SyncType.Auto:
                    return StringResources.root_sync_item_type_auto;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A null history adds nothing. TimeAgo of 0 or less gives the "just now" text; 1 to 59
        /// gives prefix, number and suffix, so 5 gives prefix + " 5 " + suffix, trimmed in case the
        /// prefix is empty; 60 or more keeps the "at" text with the synchronisation time.
        /// </summary>
        public void ProcessLastFullSyncResult(SyncHistory syncHistory)
        {
            this._logger.Debug($"ProcessLastFullSyncResult result: {syncHistory}");
            if (syncHistory != null)
            {
                var history = new SyncHistoryViewModel(syncHistory);
                var timeString = StringResources.root_sync_item_at_time + " " +
                                   history.LastSynchronizationTime;
                var ago = history.TimeAgo;
                if (ago <= 0)
                {
                    timeString = StringResources.root_sync_item_just_now;
                }
                else if (ago < 60)
                {
                    timeString = (StringResources.root_sync_item_minutes_ago_prefix + " " +
                                    ago + " " +
                                    StringResources.root_sync_item_minutes_ago)
                                    .Trim();
                }

                // The item Id comes from the hash code of the wrapper view model created just
                // above.
                var listItem = new ListItem { Id = history.GetHashCode().ToString(CultureInfo.InvariantCulture) };

                if (syncHistory.SyncResult.Equals(Core.Business.Models.SyncResultCode.Ok))
                {
                    listItem.Image = ImageSource.FromFile("ic_action_sync.png");
                    listItem.Title = StringResources.root_sync_item_title;
                    listItem.Subtitle = GetSyncType(history.SyncType);
                    listItem.Description = StringResources.root_sync_item_on_date + " " + history.LastSynchronizationDate;
                    listItem.Description2ndLine = timeString;
                }
                else
                {
                    listItem.Image = ImageSource.FromFile("ic_action_error_outline.png");
                    listItem.ImageTintColor = ((Color)Application.Current.Resources["Highlight"]).ToHex();
                    listItem.Title = StringResources.root_sync_error_title;
                    listItem.Subtitle = StringResources.root_sync_error_subtitle;
                    // A result code with no entry in the dictionary throws KeyNotFoundException,
                    // which OnGetFullSyncsAction catches and logs.
                    listItem.Description = SyncErrorMessages.Dictionary[syncHistory.SyncResult];
                    listItem.Description2ndLine = string.Empty;
                }

                this.SyncList.Add(new ListItemViewCellModel(listItem));
            }
        }

        internal void OnGetFullSyncsAction(LastSyncs result)
        {
            this._logger.Debug($"Running OnGetFullSyncsAction params: {result}");

            // On an exception the entries already added remain, and the fallback below still runs.
            try
            {
                this.SyncList.Clear();

                this.ProcessLastFullSyncResult(result.LastSuccessful);

                this.ProcessLastFullSyncResult(result.LastFailed);
            }
            catch (Exception exc)
            {
                this._logger.Error("Error Running OnGetFullSyncsAction.", exc.Message);
            }

            // The placeholder appears only when neither result produced an entry; otherwise the
            // last entry is flagged.
            if (!this.SyncList.Any())
            {
                this.SyncList.Add(new ListItemViewCellModel(new ListItem
                {
                    Id = string.Empty,
                    Image = ImageSource.FromFile("ic_action_sync.png"),
                    Title = StringResources.root_sync_item_title_not_sync,
                    Subtitle = string.Empty,
                    Description = string.Empty,
                    Description2ndLine = string.Empty
                }));
            }
            else
            {
                this.SyncList.Last().IsLastItem = true;
            }
        }

        /// <summary>
        /// Carries both results; either may be null, and a null result is skipped.
        /// </summary>
        internal class LastSyncs
        {
            public SyncHistory LastSuccessful { get; set; }

            public SyncHistory LastFailed { get; set; }
        }
    }
}
