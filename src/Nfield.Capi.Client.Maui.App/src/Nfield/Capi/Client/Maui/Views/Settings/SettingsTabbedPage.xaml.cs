/*
 * Hosts the settings screen as a tab container of three child pages: network, fieldwork and
 * diagnostics. The constructor checks most of its dependencies and gives the container a fresh
 * settings view model. It then builds each child page from the same logger, command factory and
 * settings manager, plus the services that tab needs. The user-related and event-tracking services
 * go only to the children that take them. After the tabs are added, the navigation bar is hidden
 * for this container.
 */
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels.Settings;
using Serilog;
using TordeRia;

namespace Nfield.Capi.Client.Maui.Views.Settings;

public partial class SettingsTabbedPage : TabbedPage
{
    /// <summary>
    /// Child tabs are created once per container and kept for its lifetime. No other code here
    /// reads them again.
    /// </summary>
    private readonly SettingsNetworkPage SettingsNetworkPage;
    private readonly SettingsFieldworkPage SettingsFieldworkPage;
    private readonly SettingsDiagnosticsPage SettingsDiagnosticsPage;
    private readonly IMainNavigationPage _navigationPage;

    public SettingsTabbedPage(ILogger logger,
        IAppCenterEventTraker appCenterWrapper,
        IClientSessionProvider clientSessionProvider,
        ICommandFactory commandFactory,
        ISettingsManager settingsManager,
        ILoggingLevelProvider loggingLevelProvider,
        ISignOutFunction signOutFunction,
        IUiUtilities uiUtilities,
        IEnvironmentFuncs environmentFuncs,
        IMainNavigationPage mainNavigationPage,
        IDialogs dialogs,
        ICurrentUser currentUser)
    {
        Ensure.ArgumentNotNull(logger, nameof(logger));
        Ensure.ArgumentNotNull(clientSessionProvider, nameof(clientSessionProvider));
        Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
        Ensure.ArgumentNotNull(loggingLevelProvider, nameof(loggingLevelProvider));
        Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
        Ensure.ArgumentNotNull(signOutFunction, nameof(signOutFunction));
        Ensure.ArgumentNotNull(uiUtilities, nameof(uiUtilities));
        Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
        Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));
        Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));

        InitializeComponent();

        // The container's binding context is independent of the child pages, which are given their
        // own dependencies directly.
        var model = new SettingsTabbedViewModel();

        BindingContext = model;
        _navigationPage = mainNavigationPage;

        // The network tab is the only child given the sign-out function and the event-tracking
        // service.
        SettingsNetworkPage = new SettingsNetworkPage(logger,
            appCenterWrapper,
            commandFactory,
            clientSessionProvider,
            settingsManager,
            signOutFunction,
            uiUtilities,
            currentUser);

        SettingsFieldworkPage = new SettingsFieldworkPage(
            logger,
            commandFactory,
            settingsManager,
            mainNavigationPage);

        // The diagnostics tab receives the environment, dialog and logging-level services, which
        // no other child uses.
        SettingsDiagnosticsPage = new SettingsDiagnosticsPage(
                        logger,
                        commandFactory,
                        environmentFuncs,
                        dialogs,
                        settingsManager,
                        loggingLevelProvider,
                        uiUtilities,
                        currentUser);

        // The order of these calls sets the tab order: network, then fieldwork, then diagnostics.
        Children.Add(SettingsNetworkPage);
        Children.Add(SettingsFieldworkPage);
        Children.Add(SettingsDiagnosticsPage);

        // Hides the outer navigation bar for this page through the injected navigation page, which
        // is also the one given to the fieldwork tab.
        _navigationPage.SetHasNavigationBar(this, false);
    }


}
