/*
 * Shows the address list: the constructor checks and stores its services, builds the view model as
 * the binding context, then hands that same view model to a shared list content view. That content
 * view owns the start, modify and response-code commands, which this page only exposes. Each time
 * the page appears, its appearing command fetches the addresses and passes them to that content
 * view. Adding an address clears the current address id, may save the top address for copying, and
 * opens the address details page.
 */
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.Views.CustomComponents;
using Nfield.Capi.Client.Maui.Views.SharedContent;
using System.Windows.Input;

namespace Nfield.Capi.Client.Maui.Views.Address;

public partial class AddressListPage : ContentPage
{
    private readonly Serilog.ILogger _logger;
    private readonly IMainNavigationPage _mainNavigationPage;
    private readonly IPrepareInterviewingFunction _prepareInterviewingFunction;
    private readonly ICurrentUser _currentUser;
    /// <summary>
    /// Created once by SetUpBindingContext and shared with the list content view, so both work on
    /// the same address list and flags.
    /// </summary>
    internal ViewModels.Address.AddressListViewModel ViewModel;
    private readonly ICommandFactory _commandFactory;
    private readonly IGetAddressesFunction _getAddressesFunction;
    private readonly IAppCenterEventTraker _appCenterEventTraker;
    private readonly ISettingsManager _settingsManager;
    private readonly IGetSurveyFunction _getSurveyFunction;
    private readonly IDialogs _dialogs;
    /// <summary>
    /// The three forwarding properties below return this view's commands, so they only work once
    /// the constructor has built it.
    /// </summary>
    internal readonly AddressRootListContentView _addressRootListContentView;
    internal ICommand AddAddressCommand { get; set; }
    /// <summary>
    /// Assigned in SetUpCommands; OnAppearing runs it, so it must be set before the page is first
    /// shown.
    /// </summary>
    public ICommand AppearingCommand { get; set; }
    public ICommand StartResumeQuotaButtonCommand { get => _addressRootListContentView.StartResumeQuotaButtonCommand; }
    public ICommand ModifyAddressCommand { get => _addressRootListContentView.ModifyAddressCommand; }
    public ICommand SetResponseCodeCommand { get => _addressRootListContentView.SetResponseCodeCommand; }

    public AddressListPage(Serilog.ILogger logger,
                           IMainNavigationPage mainNavigationPage,
                           ICommandFactory commandFactory,
                           IGetAddressesFunction getAddressesFunction,
                           IPrepareInterviewingFunction prepareInterviewingFunction,
                           ISettingsManager settingsManager,
                           IAppCenterEventTraker appCenterEventTraker,
                           IDialogs dialogs,
                           ICurrentUser currentUser,
                           IGetSurveyFunction getSurveyFunction)
    {
        TordeRia.Ensure.ArgumentNotNull(logger, nameof(logger));
        TordeRia.Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
        TordeRia.Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
        TordeRia.Ensure.ArgumentNotNull(getAddressesFunction, nameof(getAddressesFunction));
        TordeRia.Ensure.ArgumentNotNull(prepareInterviewingFunction, nameof(prepareInterviewingFunction));
        TordeRia.Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
        TordeRia.Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));
        TordeRia.Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
        TordeRia.Ensure.ArgumentNotNull(getSurveyFunction, nameof(getSurveyFunction));
        TordeRia.Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
        // Tags every log entry from this page with the page's type.
        _logger = logger.ForContext(GetType());
        _mainNavigationPage = mainNavigationPage;
        _commandFactory = commandFactory;
        _getAddressesFunction = getAddressesFunction;
        _prepareInterviewingFunction = prepareInterviewingFunction;
        _settingsManager = settingsManager;
        _appCenterEventTraker = appCenterEventTraker;
        _currentUser = currentUser;
        _getSurveyFunction = getSurveyFunction;
        _dialogs = dialogs;
        InitializeComponent();
        // Must run before the content view is built, because that view receives ViewModel and
        // would otherwise get null.
        SetUpBindingContext();
        _addressRootListContentView = new AddressRootListContentView(_logger, mainNavigationPage, commandFactory, settingsManager, Dispatcher, currentUser, dialogs, ViewModel);
        _addressRootListContentView.SetUpBaseCommands();
        SetUpCommands();
    }

    protected override void OnAppearing()
    {
        // Runs on every appearance, so coming back from another page fetches the list again.
        AppearingCommand.Execute(null);
    }

    internal void SetUpBindingContext()
    {
        // The null check keeps a second call from replacing the view model that the content view
        // already holds.
        if (ViewModel == null)
            BindingContext = ViewModel = new ViewModels.Address.AddressListViewModel(_logger, _currentUser, _prepareInterviewingFunction, _settingsManager, _dialogs, _commandFactory, _getSurveyFunction) { HasShadow = true };
    }
    private async void AddAddress(object _)
    {
        _logger.Debug("Running AddAddressCommand");

        // Clears any address chosen earlier before the details page opens.
        _currentUser.AddressId = null;
        CheckCopyAddressSaving();

        await _mainNavigationPage.PushAsync(Models.NavigationItemId.AddressDetails, true).ConfigureAwait(false);
    }
    internal void AddAddressButtonClicked(object sender, EventArgs e)
    {
        // Usage is tracked in the click handler, not in the command, so running AddAddressCommand
        // any other way records no event.
        _appCenterEventTraker.TrackUIUsage(UiUsage.AddAddress);
        AddAddressCommand.Execute(null);
    }

    /// <summary>
    /// Remembers the first address in the list as the copy candidate that the address details page
    /// reads, and only when copying the address is switched on. With an empty list nothing is stored, and the previously saved value stays
    /// in place.
    /// </summary>
    internal void CheckCopyAddressSaving()
    {
        // Example: with copying on and three addresses listed, the Details of the first one is
        // saved; with copying off, nothing is saved even for a full list.
        if (_settingsManager.GetBool(SettingKey.CopyAddress) && ViewModel._addressList.Any())
        {
            var previousAddress = ViewModel._addressList.First();
            _settingsManager.SetSetting(SettingKey.CopyAddressValue, previousAddress.Details);
        }
    }

    internal void ToolbarItem_ShowAll_HideFinished_Clicked(object sender, EventArgs e)
    {
        // Each tap switches between showing all addresses and hiding the finished ones.
        ViewModel.ShowAllAddresses = !ViewModel.ShowAllAddresses;
    }

    /// <summary>
    /// The addresses are read off the page's thread and handed to the shared list content, which
    /// builds the rows with the commands of SetUpBaseCommands.
    /// </summary>
    internal void SetUpCommands()
    {
        // Execute yields the IEnumerable<AddressItem> that the factory passes on to
        // OnGetAddressesAction; like the add command, it is created against ViewModel under its
        // own name.
        AppearingCommand = _commandFactory.Create<IEnumerable<AddressItem>>(ViewModel, nameof(AppearingCommand), _getAddressesFunction.Execute, _addressRootListContentView.OnGetAddressesAction, true, Dispatcher);
        AddAddressCommand = _commandFactory.Create(ViewModel, nameof(AddAddressCommand), AddAddress);
    }
}
