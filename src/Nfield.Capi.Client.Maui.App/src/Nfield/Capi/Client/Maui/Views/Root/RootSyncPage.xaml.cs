/*
 * Shows when the surveys and the app last fully synced, and starts a sync by pushing the syncing
 * page. The constructor checks every dependency, makes a new RootSyncViewModel the binding
 * context, then turns the fetch and sync actions into commands. Each time the page appears,
 * AppearingCommand runs GetFullSyncs and hands its result to the view model through
 * OnGetFullSyncsAction. Initialize stores the navigation parameters and may start a sync at once;
 * OnDisappearing clears them. ProcessResult reacts to a result message with a reboot dialog or a
 * toast.
 */
using System;
using System.Linq;
using TordeRia;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Serilog;
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.ViewModels.Root;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Business.Models;

// ReSharper disable once CheckNamespace
namespace Nfield.Capi.Client.Maui.Views.Root
{
    public partial class RootSyncPage : IExtraInit
    {
        /// <summary>
        /// Set by Initialize, passed on to the syncing page by Sync, and reset to null in
        /// OnDisappearing so a later visit does not reuse an old AutoSync request.
        /// </summary>
        internal TabbedPageParameter InitParameters;
        private RootSyncViewModel ViewModel;
        private readonly ILogger _logger;
        private readonly IGetLastFullSyncFunction _getLastFullSyncFunction;
        private readonly ISettingsManager _settingsManager;
        private readonly IMainNavigationPage _mainNavigationPage;
        private readonly ICurrentUser _currentUser;
        private readonly IDialogs _dialogs;
        private readonly ICommandFactory _commandFactory;
        private readonly IGetSurveysFunction _getSurveysFunction;

        internal System.Windows.Input.ICommand AppearingCommand { get; set; }
        internal System.Windows.Input.ICommand SyncButtonCommand { get; set; }

        public RootSyncPage(ILogger logger, ICommandFactory commandFactory, IGetLastFullSyncFunction getLastFullSyncFunction, IMainNavigationPage mainNavigationPage, IDialogs dialogs, ISettingsManager settingsManager, ICurrentUser currentUser, IGetSurveysFunction getSurveysFunction)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(getLastFullSyncFunction, nameof(getLastFullSyncFunction));
            Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
            Ensure.ArgumentNotNull(getSurveysFunction, nameof(getSurveysFunction));

            _logger = logger.ForContext(GetType());
            _getLastFullSyncFunction = getLastFullSyncFunction;
            _mainNavigationPage = mainNavigationPage;
            _settingsManager = settingsManager;
            _currentUser = currentUser;
            _dialogs = dialogs;
            _commandFactory = commandFactory;
            _getSurveysFunction = getSurveysFunction;
            InitParameters = null;

            InitializeComponent();
            // The view model must exist before SetUpCommands runs, because both commands are
            // created against ViewModel.
            SetUpBindingContext();
            SetUpCommands();
        }

        public void Initialize(object parameter)
        {
            // The parameter has to be a TabbedPageParameter; the as-cast below then leaves
            // InitParameters null only if the parameter itself was null.
            Ensure.ParameterTypeIsSupported(((dynamic)parameter).GetType(), typeof(TabbedPageParameter));
            InitParameters = parameter as TabbedPageParameter;

            // With AutoSync set, the page goes straight to the syncing page without waiting for a
            // button click.
            if (InitParameters != null && InitParameters.AutoSync)
            {
                Sync();
            }
        }

        internal void OnGetFullSyncsAction(RootSyncViewModel.LastSyncs result)
        {
            _logger.Debug($"Running OnGetFullSyncsAction params: {result}");

            ViewModel?.OnGetFullSyncsAction(result);
        }

        internal void SyncButtonClick(object sender, EventArgs e)
        {
            // A click while the command cannot execute is ignored rather than starting a second
            // sync.
            if (SyncButtonCommand.CanExecute(null))
            {
                SyncButtonCommand.Execute(null);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Any error is logged.")]
        private void Sync()
        {
            // A failure while pushing the syncing page is only logged, so the page stays usable.
            try
            {
                _logger.Debug($"Running SyncPressCommand");
                _mainNavigationPage.PushAsync(NavigationItemId.Syncing, true, InitParameters);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Sync - Error: {e.Message}");
            }
        }

        private RootSyncViewModel.LastSyncs GetFullSyncs()
        {
            // Sync info is collected per survey, while Execute(true) gives the last successful
            // full sync and Execute(false) the last failed one.
            var result = new RootSyncViewModel.LastSyncs
            {
                LastSyncInfo = _getSurveysFunction.Execute().Select(x => x.SyncInfo),
                LastSuccessful = _getLastFullSyncFunction.Execute(true),
                LastFailed = _getLastFullSyncFunction.Execute(false)
            };

            return result;
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so the last-sync details refresh after returning from the
            // syncing page.
            AppearingCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            InitParameters = null;
        }

        internal void SetUpBindingContext()
        {
            BindingContext = ViewModel = new RootSyncViewModel(_logger);
            ViewModel.HasShadow = true;
        }

        internal void SetUpCommands()
        {
            // The command runs GetFullSyncs, shows the busy state while it works, and passes the
            // result to OnGetFullSyncsAction using this page's Dispatcher.
            AppearingCommand = _commandFactory.Create<RootSyncViewModel.LastSyncs>(ViewModel, nameof(AppearingCommand), GetFullSyncs, OnGetFullSyncsAction, showBusy: true, Dispatcher);
            SyncButtonCommand = _commandFactory.Create(ViewModel, nameof(SyncButtonCommand), o => Sync());
        }

        public async Task ProcessResult(ViewResult viewResult)
        {
            if (viewResult != null)
            {
                // Only the exact message "AppNeedsReboot" opens the reboot dialog; any other
                // message is shown as a toast.
                if (viewResult.Message == "AppNeedsReboot")
                {
                    // The dialog is marshalled onto the UI thread when ProcessResult is called
                    // from another thread.
                    if (Dispatcher.IsDispatchRequired)
                    {
                        Dispatcher.Dispatch(_dialogs.ShowAppNeedsToReboot);
                    }
                    else
                    {
                        _dialogs.ShowAppNeedsToReboot();
                    }
                }
                else
                {
                    // An error while showing the toast is logged and not passed to the caller.
                    try
                    {
                        _dialogs.ShowToast(viewResult.Message);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"Error showing toast");
                    }
                }
            }
        }
    }
}
