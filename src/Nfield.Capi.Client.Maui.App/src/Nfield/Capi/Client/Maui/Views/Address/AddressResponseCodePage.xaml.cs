/*
 * Shows a list of survey response codes, lets the user select one and saves it through the view
 * model. The constructor checks every dependency, builds one view model that the XAML bindings and
 * the commands share, and creates the commands through the command factory. Each time the page
 * appears, the response codes are fetched and handed to the view model. Tapping an item refreshes
 * the selection, and Back pops the root page with an error result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.UI;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Nfield.Capi.Client.Maui.ViewModels;
using Nfield.Capi.Client.Maui.ViewModels.Address;
using Ensure = TordeRia.Ensure;

namespace Nfield.Capi.Client.Maui.Views.Address
{


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressResponseCodePage
    {
        private readonly ILogger _logger;
        private readonly ISetResponseCodeFunction _setResponseCodeFunction;
        private readonly IUiUtilities _uiUtilities;
        private readonly ICurrentUser _currentUser;

        internal AddressResponseCodeViewModel _viewModel;

        public AddressResponseCodePage(
            ILogger logger,
            IMainNavigationPage mainNavigationPage,
            ICommandFactory commandFactory,
            IGetResponseCodesFunction getResponseCodesFunction,
            ISetResponseCodeFunction setResponseCodeFunction,
            IUiUtilities uiUtilities,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(getResponseCodesFunction, nameof(getResponseCodesFunction));
            Ensure.ArgumentNotNull(setResponseCodeFunction, nameof(setResponseCodeFunction));
            Ensure.ArgumentNotNull(uiUtilities, nameof(uiUtilities));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            InitializeComponent();

            // Scopes the logger to the page type, so this page's entries and the view model's
            // entries carry this source context.
            _logger = logger.ForContext(GetType());
            _setResponseCodeFunction = setResponseCodeFunction;
            _uiUtilities = uiUtilities;
            _currentUser = currentUser;
            // One instance serves as both the binding context and the field, so the bound XAML and
            // the command handlers act on the same state.
            BindingContext = _viewModel = new AddressResponseCodeViewModel(_logger, _setResponseCodeFunction, _currentUser);

            // The factory runs the fetch and passes its result to OnResponseCodes. The page's
            // Dispatcher is handed to the factory as well.
            AppearingCommand = commandFactory.Create<IEnumerable<SurveyResponseCodeModel>>(_viewModel, nameof(AppearingCommand),
                getResponseCodesFunction.Execute, OnResponseCodes, true, Dispatcher);

            ResponseCodeSelectedCommand = commandFactory.Create(_viewModel, nameof(ResponseCodeSelectedCommand), item =>
            {
                // Null taps are ignored, so nothing is logged and the list is not refreshed.
                if (item is null)
                {
                    return;
                }

                // If the item does not implement ISelectableItem, the cast yields null and that
                // null is passed on to the refresh.
                var selectableItem = item as ISelectableItem;

                _logger.Debug($"Running ResponseCodeSelectedCommand params: {item}");

                _uiUtilities.RefreshSelectableListView(_viewModel.ResponseCodeOptions,
                    selectableItem);
            });

            SaveButtonCommand = commandFactory.Create(_viewModel, nameof(SaveButtonCommand), async e =>
                await _viewModel.Save().ConfigureAwait(false));
        }

        internal ICommand ResponseCodeSelectedCommand { get; }

        public ICommand AppearingCommand { get; }

        public ICommand SaveButtonCommand { get; }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so the codes are fetched again each time the user returns
            // to this page.
            AppearingCommand.Execute(default);
        }

        internal void ResponseCodeClick(object sender, ItemTappedEventArgs e) => ResponseCodeSelectedCommand.Execute(e.Item);

        internal async void SaveButtonTapped(object sender, EventArgs e)
        {
            // Calls the same Save as SaveButtonCommand, but without the command factory wrapper.
            await _viewModel.Save().ConfigureAwait(false);
        }

        private void OnResponseCodes(IEnumerable<SurveyResponseCodeModel> responseCodes)
        {
            _viewModel.OnResponseCodes(responseCodes);
        }

        internal void BackButtonTapped(object sender, EventArgs e)
        {
            // An Error result with "Canceled" tells the caller that the page was left without
            // saving.
            _viewModel?.RootPage.PopAsync(new ViewResult(ViewResultType.Error, "Canceled"), true);
        }
    }
}
