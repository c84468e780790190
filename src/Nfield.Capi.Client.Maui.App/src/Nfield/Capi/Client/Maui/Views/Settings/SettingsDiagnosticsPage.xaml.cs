/*
 * A settings page for diagnostic options: the constructor checks its dependencies, builds a
 * SettingsDiagnosticsViewModel, wraps four of that view model's setters in commands and makes the
 * view model the binding context. XAML event handlers feed their event data into those commands.
 * Each time the page appears, the current user's supervisor flag is pushed into the view model.
 */
using System;
using System.Windows.Input;
using Nfield.Capi.Client.Maui.ViewModels;
using Nfield.Capi.Client.Maui.ViewModels.Settings;
using Serilog;
using Microsoft.Maui.Controls.Xaml;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Maui.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsDiagnosticsPage : ContentPage
    {
        /// <summary>
        /// Built and owned by this page; it is both the binding context and the target of every
        /// command below.
        /// </summary>
        readonly SettingsDiagnosticsViewModel _viewModel;
        readonly ILogger _logger;
        readonly ICurrentUser _currentUser;

        public ICommand SyncDBSettingCommand { get; }
        public ICommand LoggingLevelSettingCommand { get; }
        public ICommand DediceIdSettingChangedCommand { get; }
        public ICommand DeviceSignInSettingChangedCommand { get; }

        public SettingsDiagnosticsPage(ILogger logger, ICommandFactory commandFactory,
            IEnvironmentFuncs environmentFuncs, IDialogs dialogs, ISettingsManager settingsManager,
            ILoggingLevelProvider loggingLevelProvider, IUiUtilities uiUtilities, ICurrentUser currentUser)
        {
            // All eight dependencies are checked before InitializeComponent, so none of the UI is
            // built from a null argument.
            TordeRia.Ensure.ArgumentNotNull(logger, nameof(logger));
            TordeRia.Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            TordeRia.Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));
            TordeRia.Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
            TordeRia.Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            TordeRia.Ensure.ArgumentNotNull(loggingLevelProvider, nameof(loggingLevelProvider));
            TordeRia.Ensure.ArgumentNotNull(uiUtilities, nameof(uiUtilities));
            TordeRia.Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            InitializeComponent();
            // The context-tagged logger is also the one passed to the view model, so its entries
            // carry this page's type.
            _logger = logger.ForContext(GetType());
            _viewModel = new SettingsDiagnosticsViewModel(_logger, commandFactory, settingsManager, loggingLevelProvider, uiUtilities, currentUser)
            {
                HasShadow = true
            };
            _currentUser = currentUser;

            // The factory gets the view model, the command's name and a lambda that passes the
            // command parameter straight to the matching view model setter.
            SyncDBSettingCommand = commandFactory.Create(_viewModel, nameof(SyncDBSettingCommand), item => _viewModel.SetSyncDBSetting(item));
            LoggingLevelSettingCommand = commandFactory.Create(_viewModel, nameof(LoggingLevelSettingCommand), item => _viewModel.SetLoggingLevelSetting(item));
            DediceIdSettingChangedCommand = commandFactory.Create(_viewModel, nameof(DediceIdSettingChangedCommand), textChanged => _viewModel.SetDeviceIdSetting(textChanged));
            DeviceSignInSettingChangedCommand = commandFactory.Create(_viewModel, nameof(DeviceSignInSettingChangedCommand), checkedChanged => _viewModel.SetDeviceSignInSetting(checkedChanged));

            // Set last, once the view model and all commands exist.
            BindingContext = _viewModel;
        }

        void SyncDBClick(object sender, EventArgs e)
        {
            // A click and a checkbox change both run this command, so SetSyncDBSetting can receive
            // either EventArgs or CheckedChangedEventArgs.
            SyncDBSettingCommand.Execute(e);
        }

        void SyncDBCheck(object sender, CheckedChangedEventArgs e)
        {
            SyncDBSettingCommand.Execute(e);
        }

        void DeviceSignInCheck(object sender, CheckedChangedEventArgs e)
        {
            DeviceSignInSettingChangedCommand.Execute(e);
        }

        void LoggingLevelClick(object sender, ItemTappedEventArgs e)
        {
            // Unlike the other handlers, this passes the tapped list item rather than the event
            // arguments.
            LoggingLevelSettingCommand.Execute(e.Item);
        }

        void DeviceIdSettingChanged(object sender, TextChangedEventArgs e)
        {
            DediceIdSettingChangedCommand.Execute(e);
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, not only at construction, so the view model gets the
            // current user's supervisor flag each time the page is shown.
            SetSupervisorStatus();
        }

        internal void SetSupervisorStatus()
        {
            _logger.Debug($"Setting Supervisor Status to {_currentUser.IsSupervisor}");

            _viewModel.SetIsSupervisor(_currentUser.IsSupervisor);
        }
    }
}
