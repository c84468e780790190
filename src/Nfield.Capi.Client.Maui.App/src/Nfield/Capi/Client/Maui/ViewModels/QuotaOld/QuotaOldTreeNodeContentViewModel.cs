/*
 * Wraps one TreeNodeOldItem for display and handles taps on it. A tap on an expandable node
 * toggles Expanded; a tap on any other node toggles Selected and then calls the owner's callback
 * with this view model. NodeData is assigned again after every tap so the binding refreshes.
 */
namespace Nfield.Capi.Client.Maui.ViewModels.QuotaOld
{
    using System;
    using System.Windows.Input;
    using Nfield.Capi.Client.Maui.Models;
    using TordeRia;
    using Serilog;

    public class QuotaOldTreeNodeContentViewModel : BaseViewModel
    {
        private readonly ILogger _logger;

        private TreeNodeOldItem _nodeData;

        public ICommand TapItemCommand
        {
            get;
            internal set;
        }

        public TreeNodeOldItem NodeData
        {
            get => this._nodeData;
            set
            {
                this._nodeData = value;
                this.OnPropertyChanged("NodeData");
            }
        }

        public QuotaOldTreeNodeContentViewModel(ILogger logger, TreeNodeOldItem treeNodeItem, ICommandFactory commandFactory, Action<QuotaOldTreeNodeContentViewModel> callbackUpdateSelection)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(treeNodeItem, "treeNodeItem");
            Ensure.ArgumentNotNull(commandFactory, "commandFactory");
            Ensure.ArgumentNotNull(callbackUpdateSelection, "callbackUpdateSelection");

            this._logger = logger;
            this.NodeData = treeNodeItem;

            // The command changes the stored item in place rather than replacing it.
            this.TapItemCommand = commandFactory.Create(this, "TapItemCommand", e =>
            {
                this._logger.Debug($"Quota Item Tapped params: {e}");

                if (this._nodeData.IsExpandable)
                {
                    this._nodeData.Expanded = !this._nodeData.Expanded;
                }
                else
                {
                    this._nodeData.Selected = !this._nodeData.Selected;
                    // The callback sees the new Selected value before the change notification
                    // below is raised.
                    callbackUpdateSelection?.Invoke(this);
                }

                // Assigns the same instance again only to raise the NodeData change notification.
                this.NodeData = this._nodeData;
            });
        }
    }
}
