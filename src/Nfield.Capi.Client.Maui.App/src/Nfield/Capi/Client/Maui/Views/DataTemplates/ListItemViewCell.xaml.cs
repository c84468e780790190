/*
 * Backs a list cell whose binding context is a ListItemViewCellModel. Button and context-menu taps
 * are reported to the event tracker, tagged with the type name of the page that hosts the cell.
 * Each tap is then passed to the view model. The view model is kept in _viewModel; when that is
 * still null, each handler reloads it from BindingContext. Changes to the menu container's
 * IsEnabled start the context-menu animation.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Maui.Converters;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.UI.Models;
using Nfield.Capi.Client.Maui.ViewModels.DataTemplates;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Maui.Views.DataTemplates
{
    public partial class ListItemViewCell : ViewCell
    {
        internal ListItemViewCellModel _viewModel;
        private ILogger _logger;
        private IAnimationHelper _animationHelper;
        internal double _expandableAreaHeight;
        internal IAppCenterEventTraker _appCenterEventTraker;

        /// <summary>
        /// Resolves dependencies from the global resolver. If BindingContext is still unset here,
        /// _viewModel starts null and the handlers reload it later.
        /// </summary>
        public ListItemViewCell()
        {
            SetUpBindingContext(DependencyResolverProvider.Current.Resolve<ILogger>(), DependencyResolverProvider.Current.Resolve<IAnimationHelper>(), BindingContext);
            _appCenterEventTraker = DependencyResolverProvider.Current.Resolve<IAppCenterEventTraker>();
        }

        internal ListItemViewCell(ILogger logger, IAnimationHelper animationHelper, IAppCenterEventTraker appCenterEventTraker, object bindingContext)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(animationHelper, nameof(animationHelper));
            Ensure.ArgumentNotNull(bindingContext, nameof(bindingContext));
            Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));

            _appCenterEventTraker = appCenterEventTraker;
            SetUpBindingContext(logger, animationHelper, bindingContext);
        }


        /// <summary>
        /// InitializeComponent must run first so that ContextMenuContainer exists before this
        /// subscribes to its PropertyChanged.
        /// </summary>
        private void SetUpBindingContext(ILogger logger, IAnimationHelper animationHelper, object bindingContext)
        {
            this.InitializeComponent();

            BindingContext = _viewModel = (ListItemViewCellModel)bindingContext;
            ContextMenuContainer.PropertyChanged += OnMenuPropertyChanged;
            _logger = logger;
            _logger.ForContext(this.GetType());
            _animationHelper = animationHelper;
        }

        internal void OnMainActionButtonClicked(object sender, EventArgs e)
        {
            if (_viewModel == null)
            {
                _viewModel = (ListItemViewCellModel)BindingContext;
            }

            // A sender that is not a Button, or a button with null text, is reported with an empty
            // name.
            var buttonName = (sender as Button)?.Text ?? string.Empty;
            _appCenterEventTraker.TrackUIUsage(UiUsage.CardButtonClicked, GetPage(sender), buttonName);

            // Runs the view model's command with the item's Id as its parameter.
            _viewModel.MainActionButtonTapped.Execute(_viewModel.ListItemData.Id);
        }

        /// <summary>
        /// Walks up the Parent chain until it reaches a Page. For a button inside a grid inside
        /// this cell on a page of type HomePage, it returns "HomePage". A null sender or a chain
        /// with no page gives an empty string.
        /// </summary>
        private string GetPage(object sender)
        {
            var parent = ((Element)sender)?.Parent;
            while (parent != null && !(parent is Page))
            {
                try
                {
                    parent = parent.Parent;
                }
                catch (Exception e)
                {
                    // The walk stops at the last element it reached, so that element's type name
                    // is returned instead.
                    Console.WriteLine(e);
                    break;
                }
            }
            return parent?.GetType()?.Name ?? string.Empty;
        }

        internal void OnContextMenuClicked(object sender, EventArgs e)
        {
            _appCenterEventTraker.TrackUIUsage(UiUsage.ContextMenuClicked, GetPage(sender));
            if (_viewModel == null)
            {
                _viewModel = BindingContext as ListItemViewCellModel;
            }

            // Menu items are rendered and their status refreshed only when the item has at least
            // one.
            if (_viewModel.ListItemData.ContextMenuItems != null && _viewModel.ListItemData.ContextMenuItems.Count > 0)
            {
                _viewModel.RenderContextMenu(ContextMenuItems, _appCenterEventTraker);
                _viewModel.RefreshMenuStatus();
            }
        }

        internal void OnMenuPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_viewModel == null)
            {
                _viewModel = BindingContext as ListItemViewCellModel;
            }

            // The property name is compared ordinally, and only IsEnabled changes start the
            // animation. NotifyItemHasBeenClickedToShow is passed along as the callback.
            if (_viewModel != null
                && e.PropertyName.Equals(nameof(ContextMenuContainer.IsEnabled), StringComparison.Ordinal))
            {
                _animationHelper.AnimateContextMenu(ContextMenuContainer, ContextMenuItems, _viewModel.NotifyItemHasBeenClickedToShow);
            }
        }
    }
}
