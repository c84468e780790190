/*
 * Builds the settings screen as a tabbed page with network, fieldwork and diagnostics tabs. The
 * constructor checks most of its dependencies, loads the XAML and sets a fresh view model as
 * binding context. It then creates each tab page, giving it only the services it needs, and adds
 * the tabs in a fixed order. Finally it asks the main navigation page to hide the navigation bar
 * for this page.
 */
using Serilog;
using TordeRia;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Forms.ViewModels.Settings;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Forms.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsTabbedPage : TabbedPage
    {
        #region fields

        /// <summary>
        /// Kept so the constructor can hide this page's navigation bar; the same instance is also
        /// handed to the fieldwork tab.
        /// </summary>
        private readonly IMainNavigationPage _navigationPage;

        #endregion fields

        #region properties

        /// <summary>
        /// Each tab page is created once in the constructor and kept for the life of this page.
        /// </summary>
        private readonly SettingsNetworkPage SettingsNetworkPage;

        private readonly SettingsFieldworkPage SettingsFieldworkPage;

        private readonly SettingsDiagnosticsPage SettingsDiagnosticsPage;

        #endregion properties

        #region ctor

        public SettingsTabbedPage(ILogger logger, IAppCenterEventTraker appCenterWrapper, IClientSessionProvider clientSessionProvider, ICommandFactory commandFactory, ISettingsManager settingsManager, ILoggingLevelProvider loggingLevelProvider, ISignOutFunction signOutFunction, IUiUtilities uiUtilities, IEnvironmentFuncs environmentFuncs, IMainNavigationPage mainNavigationPage, IDialogs dialogs, ICurrentUser currentUser)
        {
            // These checks run before anything is built, so a missing service fails here rather
            // than inside a tab.
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(loggingLevelProvider, "loggingLevelProvider");
            Ensure.ArgumentNotNull(commandFactory, "commandFactory");
            Ensure.ArgumentNotNull(signOutFunction, "signOutFunction");
            Ensure.ArgumentNotNull(uiUtilities, "uiUtilities");
            Ensure.ArgumentNotNull(dialogs, "dialogs");
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
            Ensure.ArgumentNotNull(mainNavigationPage, "mainNavigationPage");

            // The XAML is loaded first, so the tabs created below are added after anything it
            // declares.
            this.InitializeComponent();
            this.BindingContext = new SettingsTabbedViewModel();

            _navigationPage = mainNavigationPage;

            //Add the list of pages
            SettingsNetworkPage = new SettingsNetworkPage(logger, appCenterWrapper, commandFactory, clientSessionProvider, settingsManager, signOutFunction, uiUtilities, currentUser);
            SettingsFieldworkPage = new SettingsFieldworkPage(logger, commandFactory, settingsManager, mainNavigationPage);
            SettingsDiagnosticsPage = new SettingsDiagnosticsPage(logger, commandFactory, environmentFuncs, dialogs, settingsManager, loggingLevelProvider, uiUtilities, currentUser);


            // The order of these calls sets the tab order: network first, diagnostics last.
            this.Children.Add(SettingsNetworkPage);
            this.Children.Add(SettingsFieldworkPage);
            this.Children.Add(SettingsDiagnosticsPage);

            // This uses the field assigned earlier, so that assignment must stay above this call.
            _navigationPage.SetHasNavigationBar(this, false);
        }

        #endregion ctor
    }
}
