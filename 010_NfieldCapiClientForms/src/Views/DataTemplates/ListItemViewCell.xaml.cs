/*
 * A Xamarin.Forms list cell that connects its buttons and containers to a ListItemViewCellModel.
 * Taps on the main action, context menu and expand buttons each record a UI-usage event naming the
 * enclosing page, then run a view-model command or render menu or expandable-area items. When
 * either container raises an "IsTabStop" property change, the animation helper animates that
 * container and reports back through NotifyItemHasBeenClickedToShow. Both constructors go through
 * SetUpBindingContext, which builds the XAML and subscribes the container handlers.
 */
using System;
using System.ComponentModel;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Forms.ViewModels.DataTemplates;
using Nfield.Capi.Client.Forms.ViewModels.SharedContent;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.DataTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListItemViewCell : ViewCell
    {
        /// <summary>
        /// Null when the binding context is not a ListItemViewCellModel or was not yet set at
        /// construction; the click handlers retry the cast from BindingContext.
        /// </summary>
        internal ListItemViewCellModel _viewModel;
        private ILogger _logger;
        private IAnimationHelper _animationHelper;
        /// <summary>
        /// Height returned by the last expandable-area render, kept for the later animation; stays
        /// 0 until the expand button has rendered items.
        /// </summary>
        internal double _expandableAreaHeight;
        internal IAppCenterEventTraker _appCenterEventTraker;

        public ListItemViewCell()
        {
            // Dependencies come from the global resolver, and whatever BindingContext holds at
            // this moment is passed through, so the view model may still be null here.
            SetUpBindingContext(DependencyResolverProvider.Current.Resolve<ILogger>(),
                DependencyResolverProvider.Current.Resolve<IAnimationHelper>(),
                BindingContext);
            _appCenterEventTraker = DependencyResolverProvider.Current.Resolve<IAppCenterEventTraker>();
        }

        /// <summary>
        /// Explicit-dependency constructor; every argument must be non-null, including the binding
        /// context.
        /// </summary>
        internal ListItemViewCell(ILogger logger, IAnimationHelper animationHelper, IAppCenterEventTraker appCenterEventTraker, object bindingContext)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(animationHelper, nameof(animationHelper));
            Ensure.ArgumentNotNull(bindingContext, nameof(bindingContext));
            Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));
            _appCenterEventTraker = appCenterEventTraker;
            SetUpBindingContext(logger, animationHelper, bindingContext);
        }

        private void SetUpBindingContext(ILogger logger, IAnimationHelper animationHelper, object bindingContext)
        {
            InitializeComponent();
            // The as-cast gives null for any other type, leaving both BindingContext and
            // _viewModel null.
            BindingContext = _viewModel = bindingContext as ListItemViewCellModel;
            ContextMenuContainer.PropertyChanged += OnMenuPropertyChanged;
            ExpandableAreaContainer.PropertyChanged += OnExpandableAreaPropertyChanged;
            _logger = logger;
            _logger.ForContext(GetType());
            _animationHelper = animationHelper;
        }

        internal void OnMainActionButtonClicked(object sender, EventArgs e)
        {
            if (_viewModel == null)
            {
                _viewModel = BindingContext as ListItemViewCellModel;
            }

            // Falls back to an empty label when the sender is not a Button or has no text.
            var buttonText = (sender as Button)?.Text ?? string.Empty;
            _appCenterEventTraker.TrackUIUsage(UiUsage.ListActionButtonTapped, GetPage(sender), buttonText);
            // Passes the item's Id to the command; nothing runs if the view model is still null.
            _viewModel?.MainActionButtonTapped.Execute(_viewModel.ListItemData.Id);
        }

        /// <summary>
        /// Climbs the parent chain from the sender's parent to the first Page and returns its type
        /// name, e.g. Button in Grid in a page class gives that class's name; with no Page the
        /// result is empty, and if reading a parent throws, the last element reached is named.
        /// </summary>
        private string GetPage(object sender)
        {
            var elem = (sender as Element)?.Parent;
            while(elem != null)
            {
                if(elem is Page)
                {
                    break;
                }
                try
                {
                    elem = elem.Parent;
                }
                catch(Exception exc)
                {
                    Console.WriteLine(exc);
                    break;
                }
            }
            return elem?.GetType()?.Name ?? string.Empty;
        }

        internal void OnContextMenuClicked(object sender, EventArgs e)
        {
            _appCenterEventTraker.TrackUIUsage(UiUsage.ListContextMenueButtonTapped, GetPage(sender));
            if (_viewModel == null)
            {
                _viewModel = BindingContext as ListItemViewCellModel;
            }
            // A null or empty item list leaves the menu as it is.
            if ((_viewModel.ListItemData.ContextMenuItems != null) && (_viewModel.ListItemData.ContextMenuItems.Count > 0))
            {
                _viewModel.RenderContextMenu(ContextMenuItems, _appCenterEventTraker);
                _viewModel.RefreshMenuStatus();
            }
        }

        internal void OnMenuPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The containers signal show or hide through IsTabStop changes, matched by exact
            // ordinal name.
            if ((_viewModel != null) && e.PropertyName.Equals("IsTabStop", StringComparison.Ordinal))
            {
                _animationHelper.AnimateContextMenu(ContextMenuContainer, ContextMenuItems,
                                                    _viewModel.NotifyItemHasBeenClickedToShow);
            }
        }

        internal void OnExpandButtonClicked(object sender, EventArgs e)
        {
            _appCenterEventTraker.TrackUIUsage(UiUsage.ExpandedListAreaButtonTapped, GetPage(sender));
            if (_viewModel == null)
            {
                _viewModel = BindingContext as ListItemViewCellModel;
            }
            // Items render only when the data has an expandable list; the returned height feeds
            // the animation.
            if (_viewModel?.ListItemData?.ExpandableAreaItems != null)
            {
                _expandableAreaHeight = ExpandableModelUtils.RenderExpandableArea(ExpandableAreaItems, _viewModel.ListItemData);
            }
            // The status refresh runs even when nothing rendered, and its result replaces
            // ListItemData.
            _viewModel.ListItemData = ExpandableModelUtils.RefreshExpandableStatus(_viewModel.ListItemData);
        }

        internal void OnExpandableAreaPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((_viewModel != null) && e.PropertyName.Equals("IsTabStop", StringComparison.Ordinal))
            {
                // Animates with the height stored by the most recent render.
                _animationHelper.AnimateExpandableArea(ExpandableAreaContainer, ExpandableAreaItems, _expandableAreaHeight, _viewModel.NotifyItemHasBeenClickedToShow);
            }
        }
    }
}
