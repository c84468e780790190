/*
 * A page that runs one sync whenever it appears, shows the outcome and then pops itself with that
 * outcome. The constructor builds the view model and wraps the sync call in an async command whose
 * SyncResult goes to OnComplete. Initialize may supply a TabbedPageParameter beforehand; its
 * IsInitialLogon flag feeds the sync parameters and is cleared once the sync finishes or the page
 * disappears. CancelDeviceBackButton is true while the sync runs and false after it, and the
 * back-button handler returns its value. OnDisappearing drops the view model, and
 * SetUpBindingContext in OnAppearing rebuilds it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeRia;
using TordeRia.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Serilog;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.ViewModels.Root;
using Nfield.Capi.Client.Forms.Resources;
using System.Collections.Generic;
using Nfield.Capi.Client.Forms;

namespace Nfield.Capi.Client.Forms.Views.Root
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootSyncingPage : ContentPage, IExtraInit
    {
        /// <summary>
        /// Replaces the finished text, both as progress text and as the success ViewResult message,
        /// when the sync reports that the app needs a reboot.
        /// </summary>
        public const string AppNeedsReboot = "AppNeedsReboot";
        public ICommand AppearingCommand { get; set; }
        /// <summary>
        /// True from the start of the command until OnComplete, so the back button is consumed
        /// while a sync is running.
        /// </summary>
        internal bool CancelDeviceBackButton;
        internal RootSyncingViewModel ViewModel;
        internal TabbedPageParameter InitParameters;
        internal IProgressBar _progressBar;
        internal IClientSessionProvider _clientSessionProvider;
        private readonly ILogger _logger;
        private readonly ICommandFactory _commandFactory;
        private readonly IMainNavigationPage _mainNavigationPage;
        private readonly ISyncPluginProvider _syncPluginProvider;
        private readonly ISyncFunction _syncFunction;

        public RootSyncingPage() : this(
            DependencyResolverProvider.Current.Resolve<ILogger>(),
            DependencyResolverProvider.Current.Resolve<ICommandFactory>(),
            DependencyResolverProvider.Current.Resolve<IClientSessionProvider>(),
            DependencyResolverProvider.Current.Resolve<IProgressBar>(),
            DependencyResolverProvider.Current.Resolve<ISyncFunction>(),
            DependencyResolverProvider.Current.Resolve<ISyncPluginProvider>(),
            DependencyResolverProvider.Current.Resolve<IMainNavigationPage>())
        {
            
        }

        internal RootSyncingPage(
            ILogger logger,
            ICommandFactory commandFactory, 
            IClientSessionProvider clientSessionProvider,
            IProgressBar progressBar, 
            ISyncFunction syncFunction,
            ISyncPluginProvider syncPluginProvider,
            IMainNavigationPage mainNavigationPage) 
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(syncFunction, nameof(syncFunction));
            Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
            Ensure.ArgumentNotNull(clientSessionProvider, nameof(clientSessionProvider));
            Ensure.ArgumentNotNull(progressBar, nameof(progressBar));
            Ensure.ArgumentNotNull(syncPluginProvider, nameof(syncPluginProvider));

            // Log events from this page are tagged with its concrete type as source context.
            _logger = logger.ForContext(GetType());
            _commandFactory = commandFactory;
            _syncFunction = syncFunction;
            _mainNavigationPage = mainNavigationPage;
            _progressBar = progressBar;
            _clientSessionProvider = clientSessionProvider;
            _syncPluginProvider = syncPluginProvider;
            
            InitializeComponent();

            // Creates the view model here, before the command below is created with it.
            SetUpBindingContext();

            // The lambda's SyncResult is handed to OnComplete.
            AppearingCommand = _commandFactory.CreateAsync<object, SyncResult>(ViewModel, nameof(AppearingCommand),
                async (e) =>
                {
                    CancelDeviceBackButton = true;
                    _logger.Debug("Running AppearingCommand");

                    // If Initialize was never called, or the parameter was already cleared, the
                    // sync runs as a normal sync rather than an initial logon.
                    var isInitialLogon = InitParameters != null && InitParameters.IsInitialLogon;
                    var parameters = new SyncParameters
                    {
                        CancellationToken = new CancellationToken(),
                        IsInitialLogOn = isInitialLogon
                    };

                    return await _syncFunction.ExecuteAsync(parameters).ConfigureAwait(false);
                },
                OnComplete, false, true);
        }

        public void Initialize(object parameter)
        {
            // Only a TabbedPageParameter is accepted; any other type is rejected before the
            // assignment below.
            TordeRia.Ensure.ParameterTypeIsSupported(((dynamic)parameter).GetType(), new[] { typeof(TabbedPageParameter) });
            InitParameters = parameter as TabbedPageParameter;
        }

        protected override void OnAppearing()
        {
            // After OnDisappearing nulled the view model, a fresh one is created and bound here.
            SetUpBindingContext();
            
            Task.Run(async () =>
            {
                // The command starts 200 ms after appearing and is executed from a thread-pool
                // task, not from this call.
                await Task.Delay(200).ConfigureAwait(true);

                this.AppearingCommand.Execute(null);
            });

        }

        public void OnComplete(SyncResult syncResult)
        {
            TordeRia.Ensure.ArgumentNotNull(syncResult, nameof(syncResult));
            // Cleared at once, so a later appearance without a new Initialize call counts as a
            // normal sync.
            InitParameters = null;
            CancelDeviceBackButton = false;

            ViewResult viewResult;

            if(syncResult.Status == CommandStatusCode.Failed)
            {
                // The failure code selects the message that is shown on screen and returned as the
                // error ViewResult text.
                var syncErrorResult = SyncErrorMessages.Dictionary[syncResult.SyncResultCode];
                ViewModel.SyncingProgressText = StringResources.root_syncing_sync + " " + StringResources.root_syncing_failed + ". " + syncErrorResult;
                ViewModel.SyncingProgressTextColor = (Color)Application.Current.Resources["Highlight"];

                viewResult = new ViewResult(ViewResultType.Error, syncErrorResult);
            }
            else
            {
                var syncResultValue = StringResources.root_syncing_sync + " " + StringResources.root_syncing_finished + ".";
                // A missing NeedsReboot counts as no reboot needed.
                if (syncResult.NeedsReboot?.AppRebootNeeded ?? false)
                {
                    syncResultValue = AppNeedsReboot;
                }

                ViewModel.SyncingProgressText = syncResultValue;
                viewResult = new ViewResult(ViewResultType.Success, syncResultValue);
            }

            // The final text stays on screen for 1.5 seconds before the page is popped with the
            // result.
            Task.Run(async () =>
            {
                await Task.Delay(1500).ConfigureAwait(false);

                await _mainNavigationPage.PopAsync(viewResult, true).ConfigureAwait(false);
                // After an initial logon, a new Root page is opened on the main thread at tab 1
                // with both flags off, so that page neither repeats the initial-logon path nor
                // starts another automatic sync.
                if (syncResult.IsInitialLogon)
                {
                    var pageParameter = new TabbedPageParameter() { ChildrenTab = 1, IsInitialLogon = false, AutoSync = false };

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await _mainNavigationPage.NavigateTo(NavigationItemId.Root, pageParameter).ConfigureAwait(false);
                    });
                }
            });
        }

        /// <summary>
        /// Xamarin.Forms treats true as handled, so the page stays put during a sync; otherwise a
        /// toast is shown and false lets the default back navigation proceed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if(!CancelDeviceBackButton)
            {
                BaseContent.ShowToast(StringResources.root_syncing_not_canceled);
            }

            return CancelDeviceBackButton;
        }

        protected override void OnDisappearing()
        {
            // Clearing these means the next appearance gets a new view model, and a normal sync
            // unless Initialize is called again.
            ViewModel = null;
            InitParameters = null;
        }

        internal void SetUpBindingContext()
        {
            // Keeps an existing view model so that repeated calls, such as from both the
            // constructor and OnAppearing, bind only once.
            if (ViewModel == null)
            {
                BindingContext = (ViewModel = new RootSyncingViewModel(_logger, _clientSessionProvider, _progressBar, _syncPluginProvider));
            }
        }
    }
}
