/*
 * Builds the sync summary for the root screen. OnGetFullSyncsAction clears SyncList and totals the
 * per-survey pending counts through ProcessSyncInfoData. It then appends one list item each for
 * the last successful and the last failed sync through ProcessLastFullSyncResult, skipping
 * whichever is null. Afterwards the list gets either a placeholder item, when nothing was added,
 * or a mark on its final item. The count properties notify the view only when a value actually
 * changes.
 */
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.ViewModels.DataTemplates;
using Nfield.Capi.Client.Maui.Views.Root;
using TordeRia;
using TordeRia.Nfield;
using Serilog;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using ImageSource = Microsoft.Maui.Controls.ImageSource;
using StringResources = Nfield.Capi.Client.Maui.App.Resources.StringResources;
using SyncType = TordeRia.Nfield.Capi.Interviewing.Service.Client.SyncType;

namespace Nfield.Capi.Client.Maui.ViewModels.Root
{
    public class RootSyncViewModel : BaseViewModel
    {
        #region Fields
        private readonly ILogger _logger;

        private int _successfulCount;
        private int _testCount;
        private int _dropOutCount;
        private int _screenOutCount;
        private ObservableCollection<ListItemViewCellModel> _syncList;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Notifies only when the value changes; the same pattern is used for the other three
        /// counts.
        /// </summary>
        public int SuccessfulCount
        {
            get { return _successfulCount; }
            private set
            {
                if (_successfulCount != value)
                {
                    _successfulCount = value;
                    OnPropertyChanged();
                }
            }
        }

        public int TestCount
        {
            get { return _testCount; }
            private set
            {
                if (_testCount != value)
                {
                    _testCount = value;
                    OnPropertyChanged();
                }
            }
        }

        public int DropOutCount
        {
            get { return _dropOutCount; }
            private set
            {
                if (_dropOutCount != value)
                {
                    _dropOutCount = value;
                    OnPropertyChanged();
                }
            }
        }

        public int ScreenOutCount
        {
            get { return _screenOutCount; }
            private set
            {
                if (_screenOutCount != value)
                {
                    _screenOutCount = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Assigned only in the constructor; later changes reach the view through the collection's
        /// own notifications.
        /// </summary>
        public ObservableCollection<ListItemViewCellModel> SyncList
        {
            get { return _syncList; }
            private set
            {
                _syncList = value;
                OnPropertyChanged();
            }
        }
        #endregion Properties

        public RootSyncViewModel(ILogger logger)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            logger.Debug($"RootSyncViewModel ctor.");
            // Later log entries carry this concrete type as context.
            _logger = logger.ForContext(GetType());

            LoadingText = StringResources.root_sync_loading;

            SyncList = new ObservableCollection<ListItemViewCellModel>();
        }

        /// <summary>
        /// Each total sums one field across all surveys, and an empty sequence gives 0. The
        /// sequence is enumerated once per total.
        /// </summary>
        public void ProcessSyncInfoData(IEnumerable<SyncInfo> surveysSyncInfoData)
        {
            SuccessfulCount = surveysSyncInfoData.Select(x => x.ToSyncSuccessful).Sum();
            TestCount = surveysSyncInfoData.Select(x => x.ToSyncTestInterviews).Sum();
            DropOutCount = surveysSyncInfoData.Select(x => x.ToSyncDroppedOutInterviews).Sum();
            ScreenOutCount = surveysSyncInfoData.Select(x => x.ToSyncUnsuccessful).Sum();
        }

        /// <summary>
        /// Any other sync type yields an empty subtitle.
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
        /// A null history adds nothing. Example: a TimeAgo of 0 or less shows "just now". A value
        /// of 25 shows prefix, 25 and suffix, and Trim removes a stray space if the prefix or
        /// suffix is empty. Values of 60 or more keep the clock-time message.
        /// </summary>
        public void ProcessLastFullSyncResult(SyncHistory syncHistory)
        {
            _logger.Debug($"ProcessLastFullSyncResult result: {syncHistory}");

            if (syncHistory != null)
            {
                SyncHistoryViewModel viewModel = new SyncHistoryViewModel(syncHistory);
                string timeMessage = $"{StringResources.root_sync_item_at_time} {viewModel.LastSynchronizationTime}";

                if (viewModel.TimeAgo <= 0)
                {
                    timeMessage = $"{StringResources.root_sync_item_just_now}";
                }
                else if (viewModel.TimeAgo < 60)
                {
                    timeMessage = $"{StringResources.root_sync_item_minutes_ago_prefix} {viewModel.TimeAgo} {StringResources.root_sync_item_minutes_ago}".Trim();
                }

                ListItem item = new ListItem
                {
                    Id = viewModel.GetHashCode().ToString(CultureInfo.InvariantCulture)
                };

                // A successful sync shows the sync icon, its type and its date. Any other result
                // shows an error icon tinted with the Highlight colour, plus a message looked up
                // by result code. The dictionary indexer throws for a code it lacks, and
                // OnGetFullSyncsAction catches that.
                if (syncHistory.SyncResult == SyncResultCode.OK)
                {
                    item.Image = ImageSource.FromFile("ic_action_sync.svg");
                    item.Title = StringResources.root_sync_item_title;
                    item.Subtitle = GetSyncType(viewModel.SyncType);
                    item.Description = $"{StringResources.root_sync_item_on_date} {viewModel.LastSynchronizationDate}";
                    item.Description2ndLine = timeMessage;
                }
                else
                {
                    item.Image = ImageSource.FromFile("ic_action_error_outline.png"); ;
                    item.ImageTintColor = ((Color)Microsoft.Maui.Controls.Application.Current.Resources["Highlight"]).ToHex();
                    item.Title = StringResources.root_sync_error_title;
                    item.Subtitle = StringResources.root_sync_error_subtitle;
                    item.Description = SyncErrorMessages.Dictionary[syncHistory.SyncResult];
                    item.Description2ndLine = string.Empty;
                }

                SyncList.Add(new ListItemViewCellModel(item));
            }
        }

        /// <summary>
        /// The list is cleared first so that repeated calls do not duplicate items. If a step
        /// throws, the error is logged and any items already added stay; for example, a failing
        /// LastFailed item leaves the success item in place.
        /// </summary>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Any error is logged; the list still gets its placeholder or last item.")]
        internal void OnGetFullSyncsAction(LastSyncs result)
        {
            _logger.Debug($"Running OnGetFullSyncsAction params: {result}");

            try
            {
                // I have to clear the list and process all results again to avoid duplicities.
                SyncList.Clear();
                ProcessSyncInfoData(result.LastSyncInfo);
                ProcessLastFullSyncResult(result.LastSuccessful);
                ProcessLastFullSyncResult(result.LastFailed);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error Running OnGetFullSyncsAction.", ex.Message);
            }

            // An empty list gets a "not synced" placeholder with an empty Id. Otherwise the final
            // item is flagged so the view can treat it as the end.
            if (!SyncList.Any())
            {
                SyncList.Add(new ListItemViewCellModel(new ListItem { Id = string.Empty, Image = ImageSource.FromFile("ic_action_sync.svg"), Title = StringResources.root_sync_item_title_not_sync, Subtitle = string.Empty, Description = string.Empty, Description2ndLine = string.Empty }));
            }
            else
            {
                SyncList.Last().IsLastItem = true;
            }
        }

        /// <summary>
        /// Carries the three inputs that OnGetFullSyncsAction needs; either history may be null.
        /// </summary>
        internal class LastSyncs
        {
            public IEnumerable<SyncInfo> LastSyncInfo { get; set; }
            public SyncHistory LastSuccessful { get; set; }
            public SyncHistory LastFailed { get; set; }
        }
    }
}
