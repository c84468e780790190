/*
 * Holds bindable state for the old quota tree page: the total-target node, whether the current
 * selection is valid, and a notification text. Each setter raises a change notification under its
 * property's name, and the class only stores the values it is given. The constructor sets only the
 * loading text.
 */
namespace Nfield.Capi.Client.Maui.ViewModels.QuotaOld
{
    using Nfield.Capi.Client.Maui.Models;
    using Nfield.Capi.Client.Maui.App.Resources;
    using TordeRia;
    using Serilog;

    class QuotaOldTreeViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        private string _notificationText = string.Empty;
        private bool _isValidSelection;
        private TreeNodeOldItem _totalTargetNodeItem;

        public TreeNodeOldItem TotalTargetNodeItem
        {
            get
            {
                return this._totalTargetNodeItem;
            }
            set
            {
                this._totalTargetNodeItem = value;
                this.OnPropertyChanged("TotalTargetNodeItem");
            }
        }

        public bool IsValidSelection
        {
            get
            {
                return this._isValidSelection;
            }
            set
            {
                this._isValidSelection = value;
                this.OnPropertyChanged("IsValidSelection");
            }
        }

        public string NotificationText
        {
            get
            {
                return this._notificationText;
            }
            set
            {
                this._notificationText = value;
                this.OnPropertyChanged("NotificationText");
            }
        }

        public QuotaOldTreeViewModel(ILogger logger)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            // The logger is used only for this message and is not kept.
            logger.Debug("QuotaTreeViewModel ctor.");

            this.LoadingText = StringResources.quota_loading;
        }
    }
}
