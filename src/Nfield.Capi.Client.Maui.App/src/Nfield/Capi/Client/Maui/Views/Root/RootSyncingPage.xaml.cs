/*
 * Runs a sync each time the page appears and then reports the outcome and leaves the page. The
 * constructor builds AppearingCommand through the command factory; OnAppearing executes it, and it
 * calls the sync function with the initial-logon flag from InitParameters (set by Initialize) and
 * the current sync plugin. Any exception is turned into an error result, and the command hands the
 * result to OnComplete. OnComplete writes the status text to the view model, waits 1.5 seconds off
 * the UI thread, then pops the page with a ViewResult and, after an initial logon, navigates to
 * the root page. CancelDeviceBackButton is true while the sync runs so the hardware back button is
 * swallowed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Views;
using Nfield.Capi.Client.Maui.ViewModels.Root;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Nfield.Capi.Client.Maui.Views.Root;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RootSyncingPage : ContentPage, IExtraInit
{
    /// <summary>
    /// Replaces the finished text, both in the progress text and in the popped ViewResult, when the
    /// sync result says the app must reboot.
    /// </summary>
    public const string AppNeedsReboot = "AppNeedsReboot";

    /// <summary>
    /// Set true when AppearingCommand starts and false in OnComplete; OnBackButtonPressed returns
    /// it, so the back press is consumed only while a sync is in progress.
    /// </summary>
    internal bool CancelDeviceBackButton;

    internal RootSyncingViewModel ViewModel;

    /// <summary>
    /// Set by Initialize and read once when the sync starts. It is cleared in OnComplete and
    /// OnDisappearing, so a later appearance without a new Initialize call runs a non-initial sync.
    /// </summary>
    internal TabbedPageParameter? InitParameters;

    internal readonly IProgressBar _progressBar;

    internal readonly IClientSessionProvider _clientSessionProvider;

    private readonly ILogger _logger;

    private readonly ICommandFactory _commandFactory;

    private readonly IMainNavigationPage _mainNavigationPage;

    private readonly ISyncPluginProvider _syncPluginProvider;

    private readonly ISyncFunction _syncFunction;

    private readonly INotifications _notifications;

    public System.Windows.Input.ICommand AppearingCommand { get; set; }

    /// <summary>
    /// Resolves every dependency from the current resolver and passes them to the internal
    /// constructor.
    /// </summary>
    public RootSyncingPage()
        : this(
            logger: TordeRia.DependencyInjection.DependencyResolverProvider
                .Current
                .Resolve<ILogger>(),
            commandFactory: TordeRia.DependencyInjection.DependencyResolverProvider
                .Current
                .Resolve<ICommandFactory>(),
            clientSessionProvider: TordeRia.DependencyInjection.DependencyResolverProvider
                .Current
                .Resolve<IClientSessionProvider>(),
            progressBar: TordeRia.DependencyInjection.DependencyResolverProvider
                .Current
                .Resolve<IProgressBar>(),
            syncFunction: TordeRia.DependencyInjection.DependencyResolverProvider
                .Current
                .Resolve<ISyncFunction>(),
            syncPluginProvider: TordeRia.DependencyInjection.DependencyResolverProvider
                .Current
                .Resolve<ISyncPluginProvider>(),
            mainNavigationPage: TordeRia.DependencyInjection.DependencyResolverProvider
                .Current
                .Resolve<IMainNavigationPage>(),
            notifications: TordeRia.DependencyInjection.DependencyResolverProvider
                .Current
                .Resolve<INotifications>()
        )
    {
    }

    internal RootSyncingPage(
        ILogger logger,
        ICommandFactory commandFactory,
        IClientSessionProvider clientSessionProvider,
        IProgressBar progressBar,
        ISyncFunction syncFunction,
        ISyncPluginProvider syncPluginProvider,
        IMainNavigationPage mainNavigationPage,
        INotifications notifications
    )
    {
        TordeRia.Ensure.ArgumentNotNull(logger, nameof(logger));
        TordeRia.Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
        TordeRia.Ensure.ArgumentNotNull(syncFunction, nameof(syncFunction));
        TordeRia.Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
        TordeRia.Ensure.ArgumentNotNull(clientSessionProvider, nameof(clientSessionProvider));
        TordeRia.Ensure.ArgumentNotNull(progressBar, nameof(progressBar));
        TordeRia.Ensure.ArgumentNotNull(syncPluginProvider, nameof(syncPluginProvider));
        TordeRia.Ensure.ArgumentNotNull(notifications, nameof(notifications));

        // Tags every log event from this page with the page type as its source context.
        _logger = logger.ForContext(GetType());
        _commandFactory = commandFactory;
        _syncFunction = syncFunction;
        _mainNavigationPage = mainNavigationPage;
        _progressBar = progressBar;
        _clientSessionProvider = clientSessionProvider;
        _syncPluginProvider = syncPluginProvider;
        _notifications = notifications;

        InitializeComponent();
        // This must run before the command is built below, because it creates the ViewModel that
        // is passed to the factory as the busiable object.
        SetUpBindingContext();

        AppearingCommand = _commandFactory.CreateAsync(
            busiable: ViewModel,
            name: nameof(AppearingCommand),
            func: async (object e) =>
            {
                try
                {
                    CancelDeviceBackButton = true;

                    _logger.Debug("Running AppearingCommand");

                    // A missing parameter counts as a normal sync, not an initial logon.
                    bool isInitialLogOn = InitParameters != null && InitParameters.IsInitialLogon;

                    // A default token means this sync cannot be cancelled from here.
                    var syncParameters = new SyncParameters
                    {
                        CancellationToken = default,
                        IsInitialLogOn = isInitialLogOn,
                        SyncPlugin = _syncPluginProvider.CurrentSyncPlugin,
                    };
                    // ConfigureAwait(true) resumes on the captured context, so the result is
                    // returned on the UI side.
                    SyncResult result = await _syncFunction
                        .ExecuteAsync(syncParameters)
                        .ConfigureAwait(true);

                    return result;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error running AppearingCommand");

                    // Turn any exception into an Error result so that OnComplete still runs and
                    // the back button is released. SyncResultCode.UnknownError is the key for the
                    // error message lookup.
                    return new SyncResult
                    {
                        Status = CommandStatusCode.Error,
                        SyncResultCode = SyncResultCode.UnknownError,
                    };
                }
            },
            callback: OnComplete,
            showBusy: false,
            dispatcher: this.Dispatcher
        );
    }

    public void Initialize(dynamic parameter)
    {
        // The parameter is dynamic, so its runtime type is checked against TabbedPageParameter
        // before the cast.
        TordeRia.Ensure.ParameterTypeIsSupported(parameter.GetType(), typeof(TabbedPageParameter));

        InitParameters = parameter as TabbedPageParameter;
    }

    protected override void OnAppearing()
    {
        // Every appearance starts a new sync, including a return to this page from another one.
        AppearingCommand.Execute(null);
    }

    public void OnComplete(SyncResult syncResult)
    {
        TordeRia.Ensure.ArgumentNotNull(syncResult, nameof(syncResult));

        // Reset first, so the next appearance starts clean and the back button is released whether
        // the sync failed or succeeded.
        InitParameters = null;
        CancelDeviceBackButton = false;

        ViewResult viewResult;

        if (syncResult.Status == CommandStatusCode.Error)
        {
            // The indexer throws KeyNotFoundException if a result code has no entry, and this
            // method has no catch around it.
            string resultMessage = SyncErrorMessages.Dictionary[syncResult.SyncResultCode];

            ViewModel.SyncingProgressText =
                $"{StringResources.root_syncing_sync} {StringResources.root_syncing_failed}. {resultMessage}";

            // Error text uses the application's Highlight color resource; the success branch
            // leaves the color unchanged.
            ViewModel.SyncingProgressTextColor = (Color)Microsoft.Maui.Controls.Application.Current!.Resources[
                "Highlight"];

            viewResult = new ViewResult(ViewResultType.Error, resultMessage);
        }
        else
        {
            string resultMessage =
                $"{StringResources.root_syncing_sync} {StringResources.root_syncing_finished}.";

            // NeedsReboot may be null, and a null value is treated the same as no reboot needed.
            if (syncResult.NeedsReboot is not null && syncResult.NeedsReboot.AppRebootNeeded)
            {
                resultMessage = AppNeedsReboot;
            }

            ViewModel.SyncingProgressText = resultMessage;

            viewResult = new ViewResult(ViewResultType.Success, resultMessage);
        }

        // The delay runs on a pool thread so the UI stays responsive, and each navigation call is
        // sent back through the Dispatcher.
        Task.Run(async () =>
        {
            try
            {
                await Task.Delay(1500).ConfigureAwait(false);
                // Wait some to allow it to view the text before going back
                this.Dispatcher.Dispatch(async () => await _mainNavigationPage.PopAsync(viewResult, true).ConfigureAwait(true));

                // The flag is read from the result because InitParameters has already been cleared
                // above.
                if (syncResult.IsInitialLogon)
                {
                    var pageParameter = new TabbedPageParameter
                    {
                        ChildrenTab = 1,
                        IsInitialLogon = false,
                        AutoSync = false,
                    };

                    this.Dispatcher.Dispatch(async () => await _mainNavigationPage.NavigateTo(
                        NavigationItemId.Root,
                        pageParameter
                    ).ConfigureAwait(true));
                }
            }
            catch (Exception ex)
            {
                // Failures in this background task are only logged; nothing reaches the caller of
                // OnComplete.
                _logger.Error(ex, "Error running OnComplete");
            }
        });
    }

    protected override bool OnBackButtonPressed()
    {
        // Outside a sync the press is not consumed, so it goes through as a normal back navigation
        // after the toast is shown.
        if (!CancelDeviceBackButton)
        {
            _notifications.ShowToast(StringResources.root_syncing_not_canceled);
        }

        return CancelDeviceBackButton;
    }

    protected override void OnDisappearing()
    {
        // Clearing this here means an initial-logon flag never carries over to a later visit.
        InitParameters = null;
    }

    internal void SetUpBindingContext()
    {
        // Creates the view model only once, so a repeated call keeps the existing binding context.
        if (ViewModel is null)
        {
            BindingContext = ViewModel = new RootSyncingViewModel(_logger,
                _clientSessionProvider,
                _progressBar,
                _syncPluginProvider);
        }
    }
}
