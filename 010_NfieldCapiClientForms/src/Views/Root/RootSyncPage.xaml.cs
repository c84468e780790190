/*
 * Shows the last successful and last failed full sync, and starts a sync by pushing the Syncing
 * navigation item. On each appearance the page builds a fresh RootSyncViewModel as its binding
 * context and creates its commands against it. After a short delay it runs the appearing command,
 * which fetches both sync records and hands them to the view model. Initialize stores the tab
 * parameter and may start a sync at once, and leaving the page drops both the view model and the
 * parameter. Results coming back from other views reach ProcessResult, which shows either a reboot
 * dialog or a toast.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeRia;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Forms.ViewModels.Root;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.Root
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootSyncPage : ContentPage, IExtraInit
    {
        /// <summary>
        /// Set by Initialize and passed on to the Syncing page; it is reset to null on
        /// disappearing, so a sync started after that passes null.
        /// </summary>
        internal TabbedPageParameter InitParameters;

        /// <summary>
        /// Replaced on every OnAppearing and cleared on OnDisappearing, which is why later uses go
        /// through the null-conditional operator.
        /// </summary>
        private RootSyncViewModel ViewModel;
        private readonly ILogger _logger;
        private readonly IGetLastFullSyncFunction _getLastFullSyncFunction;
        private readonly ISettingsManager _settingsManager;
        private readonly IMainNavigationPage _mainNavigationPage;
        private readonly ICurrentUser _currentUser;
        private readonly IDialogs _dialogs;
        private readonly ICommandFactory _commandFactory;

        internal ICommand AppearingCommand { get; set; }
        internal ICommand SyncButtonCommand { get; set; }

        public RootSyncPage(
        ILogger logger,
            ICommandFactory commandFactory,
            IGetLastFullSyncFunction getLastFullSyncFunction,
            IMainNavigationPage mainNavigationPage,
            IDialogs dialogs,
            ISettingsManager settingsManager,
            ICurrentUser currentUser
            )
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(getLastFullSyncFunction, nameof(getLastFullSyncFunction));
            Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            // Log entries from this page carry the page type as their context.
            _logger = logger.ForContext(GetType());
            _getLastFullSyncFunction = getLastFullSyncFunction;
            _mainNavigationPage = mainNavigationPage;
            _settingsManager = settingsManager;
            _currentUser = currentUser;
            _dialogs = dialogs;
            _commandFactory = commandFactory;
            InitParameters = null;

            InitializeComponent();
        }

        public void Initialize(object parameter)
        {
            // Rejects a parameter whose runtime type is not supported as a TabbedPageParameter
            // before it is stored.
            Ensure.ParameterTypeIsSupported(((dynamic)parameter).GetType(), typeof(TabbedPageParameter));

            InitParameters = parameter as TabbedPageParameter;
            // With AutoSync set, the syncing page opens straight away instead of waiting for the
            // button.
            if (InitParameters != null && InitParameters.AutoSync)
            {
                Sync();
            }
        }

        internal void OnGetFullSyncsAction(RootSyncViewModel.LastSyncs result)
        {
            _logger.Debug($"Running {nameof(OnGetFullSyncsAction)} params: {result}");
            ViewModel?.OnGetFullSyncsAction(result);
            
        }

        internal void SyncButtonClick(object sender, EventArgs e)
        {
            // The command exists only after SetUpCommands has run in OnAppearing, and it runs only
            // when it reports that it can execute.
            if (SyncButtonCommand.CanExecute(null))
            {
                SyncButtonCommand.Execute(null);
            }
        }

        private void Sync()
        {
            try
            {
                _logger.Debug($"Running SyncPressCommand");
                // Hands the tab parameter on so the syncing page receives the same settings this
                // page was initialized with.
                _mainNavigationPage.PushAsync(NavigationItemId.Syncing, true, InitParameters);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"{nameof(Sync)} - Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Execute(true) returns the last successful full sync and Execute(false) the last failed
        /// one; the appearing command runs this as its work.
        /// </summary>
        private RootSyncViewModel.LastSyncs GetFullSyncs()
        {
            var lastSyncs = new RootSyncViewModel.LastSyncs()
            {
                LastSuccessful = _getLastFullSyncFunction.Execute(true),
                LastFailed = _getLastFullSyncFunction.Execute(false)
            };
           
            return lastSyncs;
        }

        protected override void OnAppearing()
        {
            // Must run before SetUpCommands, because both commands are created against the view
            // model built here.
            SetUpBindingContext();

            SetUpCommands();

            // Unfortunately this is needed to have proper style set
            // with the current implementation of using additional resource
            // dictionaries in XAML.
            // The style is not applied yet when OnAppearing() is called.
            Task.Run(async () =>
            {
                await Task.Delay(200).ConfigureAwait(true);
                    AppearingCommand.Execute(null);
            });
        }

        protected override void OnDisappearing()
        {
            // Clearing the view model means a late appearing-command result is dropped; the next
            // appearance builds a new one.
            ViewModel = null;
            InitParameters = null;
        }

        internal void SetUpBindingContext()
        {
            BindingContext = ViewModel = new RootSyncViewModel(_logger);
            ViewModel.HasShadow = true;
        }

        internal void SetUpCommands()
        {
            // GetFullSyncs is the command's work, and its result is passed to
            // OnGetFullSyncsAction.
            AppearingCommand = _commandFactory.Create<RootSyncViewModel.LastSyncs>(ViewModel, nameof(AppearingCommand), GetFullSyncs, OnGetFullSyncsAction, handlesBusyState: false);

            SyncButtonCommand = _commandFactory.Create(ViewModel, nameof(SyncButtonCommand), o =>
            {
                Sync();
            });
        }

        public async Task ProcessResult(Models.ViewResult viewResult)
        {
            if (viewResult != null)
            {
                // The message "AppNeedsReboot" opens the reboot dialog on the main thread; any
                // other message is shown as a toast.
                if (viewResult.Message == "AppNeedsReboot")
                {

                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        _dialogs.ShowAppNeedsToReboot();
                    }).ConfigureAwait(true);
                }
                else
                {
                    BaseContent.ShowToast(viewResult.Message, BaseContentView.ToastPosition.Higher);
                }
            }
        }
    }
}
