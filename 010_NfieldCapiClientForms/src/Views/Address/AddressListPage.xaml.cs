/*
 * A Xamarin.Forms page that lists addresses. On each appearance it builds a view model if none
 * exists and hands it to the embedded list content. It then sets up commands and, after a 200 ms
 * delay, runs the appearing command. Disappearing drops the view model, so the next appearance
 * starts with a fresh one. Adding an address clears the current user's address id, may save the
 * first listed address's details as a setting, and then pushes the address details page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeRia;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Forms.Models;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.Address
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressListPage : ContentPage
    {
        private readonly ILogger _logger;
        private readonly IMainNavigationPage _mainNavigationPage;
        private readonly IPrepareInterviewingFunction _prepareInterviewingFunction;
        private readonly ICurrentUser _currentUser;
        private readonly ICommandFactory _commandFactory;
        private readonly IGetAddressesFunction _getAddressesFunction;
        private readonly IAppCenterEventTraker _appCenterEventTraker;
        private readonly ISettingsManager _settingsManager;
        private readonly IGetSurveyFunction _getSurveyFunction;

        /// <summary>
        /// Null from OnDisappearing until the next OnAppearing. Members that read it, such as
        /// CheckCopyAddressSaving and the toolbar toggle, expect the page to be showing.
        /// </summary>
        internal ViewModels.Address.AddressListViewModel ViewModel;

        internal ICommand AddAddressCommand { get; set; }
        public ICommand AppearingCommand { get; set; }

        /// <summary>
        /// Each of the nine dependencies is passed to a not-null check before any field is
        /// assigned, and all fields are set before InitializeComponent runs.
        /// </summary>
        public AddressListPage(ILogger logger, IMainNavigationPage mainNavigationPage, ICommandFactory commandFactory, IGetAddressesFunction getAddressesFunction, IPrepareInterviewingFunction prepareInterviewingFunction, ISettingsManager settingsManager, IAppCenterEventTraker appCenterEventTraker, ICurrentUser currentUser, IGetSurveyFunction getSurveyFunction)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(mainNavigationPage, "mainNavigationPage");
            Ensure.ArgumentNotNull(commandFactory, "commandFactory");
            Ensure.ArgumentNotNull(getAddressesFunction, "getAddressesFunction");
            Ensure.ArgumentNotNull(prepareInterviewingFunction, "prepareInterviewingFunction");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(appCenterEventTraker, "appCenterEventTraker");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            Ensure.ArgumentNotNull(getSurveyFunction, "getSurveyFunction");

            // The logger is scoped to this page's runtime type, so its entries carry that type as
            // context.
            _logger = logger.ForContext(GetType());
            _mainNavigationPage = mainNavigationPage;
            _commandFactory = commandFactory;
            _getAddressesFunction = getAddressesFunction;
            _prepareInterviewingFunction = prepareInterviewingFunction;
            _settingsManager = settingsManager;
            _appCenterEventTraker = appCenterEventTraker;
            _currentUser = currentUser;
            _getSurveyFunction = getSurveyFunction;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The binding context must exist first, because the list content receives ViewModel on
            // the next line.
            SetUpBindingContext();
            AddressRootListContent.OnParentAppearing(ViewModel);
            SetUpCommands();

            // The delayed run re-checks ViewModel. If the page disappeared within the 200 ms,
            // ViewModel is null and the appearing command is skipped.
            Task.Run(async () =>
            {
                await Task.Delay(200).ConfigureAwait(true);
                if (ViewModel != null)
                {
                    AppearingCommand.Execute(null);
                }
            });
        }

        protected override void OnDisappearing()
        {
            AddressRootListContent.OnParentDisappearing();
            // Clearing this makes the next SetUpBindingContext build a new view model. It also
            // stops a pending delayed appearing command from running.
            ViewModel = null;
        }

        internal void SetUpBindingContext()
        {
            // Repeated calls keep the existing view model and binding context.
            if (ViewModel != null) return;
            BindingContext = ViewModel = new ViewModels.Address.AddressListViewModel(_logger, _currentUser, _prepareInterviewingFunction, _settingsManager, _getSurveyFunction)
                {HasShadow = true};
        }

        internal void AddAddressButtonClicked(object sender, EventArgs e)
        {
            _appCenterEventTraker.TrackUIUsage(UiUsage.AddNewAddressFromAddressList);
            // Relies on AddAddressCommand having been assigned before the button is clicked.
            AddAddressCommand.Execute(null);
        }

        internal void CheckCopyAddressSaving()
        {
            // Only acts when the copy setting is on and the list has at least one entry. With an
            // empty list nothing is stored.
            if (_settingsManager.GetBool(SettingKey.CopyAddressDataOnNew) && ViewModel._addressList.Any())
            {
                var selectedAddress = ViewModel._addressList.First();
                _settingsManager.SetSetting(SettingKey.LastFilledAddressDetail, selectedAddress.Details);
            }
        }

        internal void ToolbarItem_ShowAll_HideFinished_Clicked(object sender, EventArgs e)
        {
            // Toggle
            ViewModel.ShowAllAddresses = !ViewModel.ShowAllAddresses;
        }

        private async void ExecuteAddAddressCommand(object parameter)
        {
            _logger.Debug("Running AddAddressCommand");
            // The address id is cleared and the copy setting stored before navigation, so both are
            // done by the time the details page is pushed.
            _currentUser.AddressId = null;
            CheckCopyAddressSaving();
            
            await _mainNavigationPage.PushAsync(NavigationItemId.AddressDetails, true).ConfigureAwait(false);
        }
    }
}
