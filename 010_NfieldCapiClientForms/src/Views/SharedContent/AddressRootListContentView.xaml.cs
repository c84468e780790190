/*
 * Shows an address list and connects its row actions to navigation. A host page calls
 * OnParentAppearing, which binds the given view model and then builds the three commands and
 * subscribes AddressesAction to OnGetAddressesAction. OnParentDisappearing removes that
 * subscription and clears ViewModel. When OnGetAddressesAction is invoked with addresses, the view
 * model rebuilds its observable list with the commands and a click callback, every row is
 * collapsed, and the list may scroll to the current user's address. The start/resume command asks
 * the view model for a navigation target, and OnPrepareStartResume then navigates to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using TordeRia;
using Serilog;

using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Forms.ViewModels;
using Nfield.Capi.Client.Forms.ViewModels.DataTemplates;
using Nfield.Capi.Client.Forms.ViewModels.SharedContent;
using Nfield.Capi.Client.Forms.Views.DataTemplates;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using TordeRia.DependencyInjection;

using Application = Xamarin.Forms.Application;

using Nfield.Capi.Client.Forms.Models;

namespace Nfield.Capi.Client.Forms.Views.SharedContent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressRootListContentView : ContentView
    {
        internal readonly IMainNavigationPage _navigationPage;
        internal readonly IPrepareInterviewingFunction _prepareInterviewingFunction;
        internal readonly ICommandFactory _commandFactory;
        private readonly ICurrentUser _currentUser;
        private readonly ISettingsManager _settingsManager;
        private readonly IUiUtilities _uiUtilities;
        internal Serilog.ILogger Logger { get; }
        internal AddressRootListContentViewModel ViewModel;
        /// <summary>
        /// Multicast delegate that receives a fetched address list. Each SetUpCommands call adds
        /// AddressesAction once, and each OnParentDisappearing call removes it once.
        /// </summary>
        internal Action<IEnumerable<AddressItem>> OnGetAddressesAction;
        

        public ICommand StartResumeQuotaButtonCommand { get; internal set; }

        public ICommand ModifyAddressCommand { get; internal set; }

        public ICommand SetResponseCodeCommand { get; internal set; }


        /// <summary>
        /// XAML needs a parameterless constructor, so this one resolves every dependency from the
        /// global resolver and passes them to the main constructor.
        /// </summary>
        public AddressRootListContentView() : this(DependencyResolverProvider.Current.Resolve<ILogger>(),
            DependencyResolverProvider.Current.Resolve<IMainNavigationPage>(),
            DependencyResolverProvider.Current.Resolve<ICommandFactory>(),
            DependencyResolverProvider.Current.Resolve<IPrepareInterviewingFunction>(),
            DependencyResolverProvider.Current.Resolve<IUiUtilities>(),
            DependencyResolverProvider.Current.Resolve<ICurrentUser>(),
            DependencyResolverProvider.Current.Resolve<ISettingsManager>())
        {
        }

        public AddressRootListContentView(ILogger logger,
            IMainNavigationPage navigationPage, ICommandFactory commandFactory,
            IPrepareInterviewingFunction prepareInterviewingFunction, IUiUtilities uiUtilities,
            ICurrentUser currentUser, ISettingsManager settingsManager)
        {
            // A null dependency is rejected before any field is assigned or InitializeComponent
            // builds the UI.
            Ensure.ArgumentNotNull(navigationPage, nameof(navigationPage));
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(prepareInterviewingFunction, nameof(prepareInterviewingFunction));
            Ensure.ArgumentNotNull(uiUtilities, nameof(uiUtilities));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));

            // Log entries from this view are tagged with its runtime type.
            Logger = logger.ForContext(GetType());
            _prepareInterviewingFunction = prepareInterviewingFunction;
            _uiUtilities = uiUtilities;
            _navigationPage = navigationPage;
            _commandFactory = commandFactory;
            _currentUser = currentUser;
            _settingsManager = settingsManager;

            InitializeComponent();
        }

        /// <summary>
        /// Binding must run first because SetUpCommands reads ViewModel and creates every command
        /// against it.
        /// </summary>
        public void OnParentAppearing(AddressRootListContentViewModel viewModel)
        {
            SetUpBindingContext(viewModel);
            SetUpCommands();
        }

        public void OnParentDisappearing()
        {
            // If handlers are invoked after this, AddressesAction is no longer among them. Setting
            // ViewModel to null also makes any later call to it do nothing.
            OnGetAddressesAction -= AddressesAction;
            ViewModel = null;
        }

        /// <summary>
        /// Receives the target that StartResumeQuotaButtonCommand's body returns. Interviewing goes
        /// to the WebUI item through NavigateTo, Quota is pushed onto the stack, and None only logs
        /// a warning. Any other value falls through the switch and does nothing.
        /// </summary>
        internal async void OnPrepareStartResume(NavigationTarjet navigateTarget)
        {
            switch (navigateTarget)
            {
                case NavigationTarjet.Interviewing:
                    await _navigationPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);
                    break;
                case NavigationTarjet.Quota:
                    await _navigationPage.PushAsync(NavigationItemId.Quota, false).ConfigureAwait(false);
                    break;
                case NavigationTarjet.None:
                    Logger.Warning($"No navigation target selected");
                    break;
            }
        }

        internal void OnElementClickedCallback(object o, EventArgs e)
        {
            // Senders that are not list cell models are ignored.
            if (o is ListItemViewCellModel clickedElement)
            {
                // The clicked row is scrolled to the centre only when CollapseAll returns true for
                // it.
                if (_uiUtilities.CollapseAll(ViewModel.AddressObservableList, clickedElement, true))
                {
                    _uiUtilities.ListViewScroll(ListViewAddress, clickedElement, ScrollToPosition.Center);
                }
            }
        }

        internal void SetUpBindingContext(AddressRootListContentViewModel viewModel)
        {
            // The same instance becomes both the binding source and the model the commands and
            // callbacks use.
            BindingContext = ViewModel = viewModel;
        }

        internal void SetUpCommands()
        {
            SetResponseCodeCommand = _commandFactory.Create(ViewModel, nameof(SetResponseCodeCommand),
                async id =>
                {
                    Logger.Debug($"Running {nameof(SetResponseCodeCommand)} params: {id}");
                    // The id is turned into a string for FillCurrentUser before the response code
                    // page is pushed.
                    ViewModel.FillCurrentUser(id.ToString());
                    await _navigationPage.PushAsync(NavigationItemId.AddressResponseCode).ConfigureAwait(false);
                });

            // This factory variant takes a body that returns a navigation target, and
            // OnPrepareStartResume is passed as the step that handles it.
            StartResumeQuotaButtonCommand = _commandFactory.CreateAsync(ViewModel, nameof(StartResumeQuotaButtonCommand),
                async id =>
                {
                    Logger.Debug($"Running StartInterview Button params: {id}");
                    // Every row is collapsed before the interview is prepared.
                    _uiUtilities.CollapseAll(ViewModel.AddressObservableList);

                    // ConfigureAwait(true) resumes on the captured context, unlike the other
                    // awaits here.
                    return await ViewModel.PrepareAndGetNavigationTarget(id).ConfigureAwait(true);
                },
                OnPrepareStartResume);

            ModifyAddressCommand = _commandFactory.Create(ViewModel, nameof(ModifyAddressCommand),
                async id =>
                {
                    Logger.Debug($"Running {nameof(ModifyAddressCommand)} params: {id}");
                    // When id is null, id?.ToString() passes null to FillCurrentUser instead of
                    // throwing.
                    ViewModel.FillCurrentUser(id?.ToString());
                    await _navigationPage.PushAsync(NavigationItemId.AddressDetails).ConfigureAwait(false);
                });


            // The subscription is added last because AddressesAction hands all three commands to
            // the view model, so they must exist first.
            OnGetAddressesAction += AddressesAction;
        }

        private void AddressesAction(IEnumerable<AddressItem> result)
        {
            Logger.Debug($"Running {nameof(OnGetAddressesAction)} params: {result}");
            // ViewModel is null after OnParentDisappearing, and then the result is dropped.
            if (ViewModel != null)
            {
                ViewModel.ProcessGetAddressesListResult(result, OnElementClickedCallback, StartResumeQuotaButtonCommand, ModifyAddressCommand, SetResponseCodeCommand);
                _uiUtilities.CollapseAll(ViewModel.AddressObservableList);

                // Scrolling is attempted only when the auto-scroll setting is on and the current
                // user has an address id.
                if (_settingsManager.GetBool(SettingKey.AUTO_SCROLL_ADDRESSLIST) && _currentUser.AddressId != null)
                {
                    // Each address is paired with its position in result, and the first whose
                    // AddressId matches is taken. For example, a match on the second of three
                    // addresses gives Index 1. That index counts positions in result, not in the
                    // observable list, so the clamp below is needed.
                    var res = result.Select((a, i) => new {Address = a, Index = i}).FirstOrDefault(a => a.Address.AddressId == _currentUser.AddressId);
                    if (res != null && ViewModel.AddressObservableList.Count > 0)
                    {
                        // Clamps to the last entry: a match at index 7 in a list of 5 scrolls to
                        // index 4. An empty observable list is skipped, as there is nothing to
                        // scroll to.
                        var lastIndex = Math.Min(res.Index, ViewModel.AddressObservableList.Count-1);
                        var scrollTo = ViewModel.AddressObservableList[lastIndex];

                        _uiUtilities.ListViewScroll(ListViewAddress, scrollTo, ScrollToPosition.Center, false);
                    }
                }
            }
        }
    }
}
