/*
 * Handles the page where a response code is chosen for an address. The constructor rejects null
 * dependencies, makes a new view model the binding context, and builds three commands through the
 * command factory. The load command runs the response-code query and passes the result to the view
 * model. The tap command refreshes the list's selection, and the save command calls the view
 * model's Save. OnDisappearing clears the view model field, and OnAppearing restores it from
 * BindingContext before loading the codes again.
 */
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Forms.ViewModels;
using Nfield.Capi.Client.Forms.ViewModels.Address;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.Address
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressResponseCodePage : ContentPage
    {
        /// <summary>
        /// Set to null when the page disappears and restored from BindingContext when it appears,
        /// so it can be null between those two events.
        /// </summary>
        internal AddressResponseCodeViewModel _viewModel;
        private readonly ILogger _logger;
        private readonly ISetResponseCodeFunction _setResponseCodeFunction;
        private readonly IUiUtilities _uiUtilities;
        private readonly ICurrentUser _currentUser;

        internal ICommand ResponseCodeSelectedCommand { get; }

        public ICommand AppearingCommand { get; }

        public ICommand SaveButtonCommand { get; }

        public AddressResponseCodePage(ILogger logger,
                                       IMainNavigationPage mainNavigationPage,
                                       ICommandFactory commandFactory,
                                       IGetResponseCodesFunction getResponseCodesFunction,
                                       ISetResponseCodeFunction setResponseCodeFunction,
                                       IUiUtilities uiUtilities,
                                       ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(getResponseCodesFunction, nameof(getResponseCodesFunction));
            Ensure.ArgumentNotNull(setResponseCodeFunction, nameof(setResponseCodeFunction));
            Ensure.ArgumentNotNull(uiUtilities, nameof(uiUtilities));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            
            InitializeComponent();
            _logger = logger.ForContext(this.GetType());
            _setResponseCodeFunction = setResponseCodeFunction;
            _uiUtilities = uiUtilities;
            _currentUser = currentUser;
            BindingContext = _viewModel = new AddressResponseCodeViewModel(_logger, _setResponseCodeFunction, _currentUser);
            // The command runs getResponseCodesFunction.Execute and hands the returned codes to
            // OnResponseCodes, which forwards them to the view model.
            this.AppearingCommand = commandFactory.Create<IEnumerable<SurveyResponseCodeModel>>(_viewModel, "AppearingCommand", getResponseCodesFunction.Execute, OnResponseCodes, true, true);
            this.ResponseCodeSelectedCommand = commandFactory.Create(_viewModel, "ResponseCodeSelectedCommand", (item) =>
            {
                // A tap that carries no item is ignored, so nothing is logged or refreshed.
                if (item == null)
                {
                    return;
                }

                // If the item is not an ISelectableItem, this is null, and that null is still
                // passed to RefreshSelectableListView.
                var selectedItem = item as ISelectableItem;

                _logger.Debug($"Running ResponseCodeSelectedCommand params: {item}");

                _uiUtilities.RefreshSelectableListView(_viewModel.ResponseCodeOptions, selectedItem);
            });
            this.SaveButtonCommand = commandFactory.Create(_viewModel, "SaveButtonCommand", async e => await _viewModel.Save().ConfigureAwait(false));
        }

        protected override void OnAppearing()
        {
            // Restores the view model cleared by OnDisappearing, so the commands and handlers can
            // reach it again after the page is shown a second time.
            this._viewModel = this._viewModel ?? BindingContext as AddressResponseCodeViewModel;
            // The load is queued on a background task after a 200 ms delay, so OnAppearing returns
            // without waiting for the response codes.
            Task.Run(async () =>
            {
                await Task.Delay(200).ConfigureAwait(true);
                AppearingCommand.Execute(null);
            });
        }

        protected override void OnDisappearing()
        {
            this._viewModel = null;
        }

        internal void ResponseCodeClick(object sender, ItemTappedEventArgs e)
        {
            // Routing the tap through the command gives it the same null check, logging and
            // selection refresh as any other use of that command.
            ResponseCodeSelectedCommand.Execute(e.Item);
        }

        internal async void SaveButtonTapped(object sender, EventArgs e)
        {
            // Saves through the same view model Save call that SaveButtonCommand uses.
            await _viewModel.Save().ConfigureAwait(false);
        }

        private void OnResponseCodes(IEnumerable<SurveyResponseCodeModel> responseCodes)
        {
            _viewModel.OnResponseCodes(responseCodes);
        }

        internal void BackButtonTapped(object sender, EventArgs e)
        {
            // Pops the page with an Error result labelled "Canceled". The null-conditional skips
            // the pop while the view model field is cleared.
            this._viewModel?.RootPage.PopAsync(new ViewResult(ViewResultType.Error, "Canceled"), true);
        }
    }
}
