/*
 * Lets the user pick the server and the sync mode and saves each choice to the settings manager.
 * The constructor checks its dependencies, builds the view model, sizes the server list and
 * creates five commands through the command factory. The XAML event handlers lower down only
 * forward event data to these commands. Server choices are saved and then passed to the view
 * model's SelectNewSettingAndSignOutAsync. The custom, editable server entry is always found as
 * the first option whose EditableValue is true.
 */
using System.Windows.Input;
using CommunityToolkit.Maui.Core.Extensions;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ClientData.Interviews;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Models.Settings;
using Nfield.Capi.Client.Maui.ViewModels.Settings;
using Serilog;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Maui.Services;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Maui.ViewModels;
using Nfield.Capi.Client.Maui.ClientData;

namespace Nfield.Capi.Client.Maui.Views.Settings
{
    public partial class SettingsNetworkPage : ContentPage
    {
        /// <summary>
        /// Serves as the binding context and supplies the setting keys and option lists that every
        /// command reads.
        /// </summary>
        internal readonly SettingsNetworkViewModel _viewModel;
        private readonly ILogger _logger;
        private readonly IAppCenterEventTraker _appCenterWrapper;
        /// <summary>
        /// Kept for CleanServerButtonClicked, since the command lambdas use the constructor
        /// parameter directly.
        /// </summary>
        private IUiUtilities _uiUtilities;

        public ICommand ServerSettingCommand { get; }
        public ICommand ServerSettingCustomChangedCommand { get; }
        public ICommand ServerSettingCustomFocusedCommand { get; }
        public ICommand ServerCustomCompletedCommand { get; }
        public ICommand SyncModeSettingCommand { get; }

        public SettingsNetworkPage(
            ILogger logger,
            IAppCenterEventTraker appCenterWrapper,
            ICommandFactory commandFactory,
            IClientSessionProvider clientSessionProvider,
            ISettingsManager settingsManager,
            ISignOutFunction signOutFunction,
            IUiUtilities uiUtilities,
            ICurrentUser currentUser)
        {
            TordeRia.Ensure.ArgumentNotNull(logger, nameof(logger));
            TordeRia.Ensure.ArgumentNotNull(appCenterWrapper, nameof(appCenterWrapper));
            TordeRia.Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            TordeRia.Ensure.ArgumentNotNull(clientSessionProvider, nameof(clientSessionProvider));
            TordeRia.Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            TordeRia.Ensure.ArgumentNotNull(signOutFunction, nameof(signOutFunction));
            TordeRia.Ensure.ArgumentNotNull(uiUtilities, nameof(uiUtilities));
            TordeRia.Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            // This must run before SetDynamicHeightForServerSelector, which sizes ListViewServer,
            // a control created here.
            InitializeComponent();

            _appCenterWrapper = appCenterWrapper;
            // Tags log entries with this page's type so the debug lines below can be traced to it.
            _logger = logger.ForContext(GetType());
            _viewModel = new SettingsNetworkViewModel(
                _appCenterWrapper,
                clientSessionProvider,
                settingsManager,
                signOutFunction,
                uiUtilities,
                currentUser)
            { HasShadow = true};

            _uiUtilities = uiUtilities;

            // This runs after _viewModel is assigned because the height depends on the number of
            // server options.
            SetDynamicHeightForServerSelector();

            BindingContext = _viewModel;

            // Ignores any tapped item that is not a SettingSelectorOption. Otherwise it saves the
            // option's value before the view model selects it and signs out.
            ServerSettingCommand = commandFactory.Create(_viewModel, nameof(ServerSettingCommand), async item =>
            {
                // Update settings and the setting selector to reflect the set setting.
                if (item is not SettingSelectorOption itemSelected) return;

                _logger.Debug($"Running ServerSettingCommand params: {item}");
                settingsManager.SetSetting(_viewModel.ServerSetting.Key, itemSelected.Value);

                await _viewModel.SelectNewSettingAndSignOutAsync(itemSelected).ConfigureAwait(false);
            });

            ServerSettingCustomChangedCommand = commandFactory.Create(_viewModel, nameof(ServerSettingCustomChangedCommand), textChanged =>
            {
                _logger.Debug($"Running ServerSettingCustomChangedCommand params: {textChanged}");
                TextChangedEventArgs args = (TextChangedEventArgs)textChanged;

                // Saves only when both the old and the new text are non-null. It stores the
                // editable option's current Value, not the text carried by the event args.
                if (args.OldTextValue != null && args.NewTextValue != null)
                {
                    // First throws InvalidOperationException if no option is editable. The same
                    // lookup in the other handlers behaves the same way.
                    var selectedEditableSetting = _viewModel.ServerSetting.Options.First(
                    opt => ((SettingSelectorOption)opt).EditableValue
                   );

                    settingsManager.SetSetting(_viewModel.ServerSetting.Key, selectedEditableSetting.Value);
                }
            });

            ServerSettingCustomFocusedCommand = commandFactory.Create(_viewModel, nameof(ServerSettingCustomFocusedCommand), focus =>
            {
                _logger.Debug($"Running ServerSettingCustomFocusedCommand params: {focus}");

                var selectedEditableSetting = _viewModel.ServerSetting.Options.First(
                    opt => ((SettingSelectorOption)opt).EditableValue
                   );

                // The argument is the bool IsFocused from ServerCustomFocused. The custom option
                // is saved and highlighted only when the entry gains focus and that option is not
                // already selected, so refocusing does nothing.
                if ((bool)focus == true && !selectedEditableSetting.Selected)
                {
                    settingsManager.SetSetting(_viewModel.ServerSetting.Key, selectedEditableSetting.Value);
                    uiUtilities.RefreshSelectableListView(_viewModel.ServerSetting.Options, selectedEditableSetting);
                }
            });

            // When the custom entry is completed, the user is signed out with the editable option
            // through the view model and the list is then redrawn. This command does not call
            // SetSetting itself.
            ServerCustomCompletedCommand = commandFactory.Create(_viewModel, nameof(ServerCustomCompletedCommand), async sender =>
            {
                // Update settings and the setting selector to reflect the set setting.
                _logger.Debug($"Running ServerCustomCompletedCommand params: {sender}");
                var selectedEditableSetting = _viewModel.ServerSetting.Options.First(
                    opt => ((SettingSelectorOption)opt).EditableValue
                   );

                await _viewModel.SelectNewSettingAndSignOutAsync(selectedEditableSetting).ConfigureAwait(false);

                uiUtilities.RefreshListView(_viewModel.ServerSetting.Options);
            });

            // Unlike the server commands, a sync mode change only saves the value and refreshes
            // the list, with no sign-out.
            SyncModeSettingCommand = commandFactory.Create(_viewModel, nameof(SyncModeSettingCommand), item =>
            {
                // Update settings and the setting selector to reflect the set setting.
                _logger.Debug($"Running SyncModeSettingCommand params: {item}");

                var itemSelected = item as SettingSelectorOption;
                
                settingsManager.SetSetting(_viewModel.SyncModeSetting.Key, itemSelected.Value);
                uiUtilities.RefreshSelectableListView(_viewModel.SyncModeSetting.Options, itemSelected);
            });
        }

        /// <summary>
        /// Fixes the server list's height to the option count times the RowHeight from the
        /// ListViewSelector style, plus 4. For example, 3 options with RowHeight 50 give 154. The
        /// height is computed once, and the setter's value is cast to int.
        /// </summary>
        private void SetDynamicHeightForServerSelector()
        {
            // Hack to avoid Listview height resizing in Ios
            Setter? heigthSetter = ((Style)Application.Current.Resources["ListViewSelector"]).Setters
                .FirstOrDefault(s => s.Property.PropertyName == "RowHeight");
            var list_rowHeight = (int)heigthSetter.Value;
            var list_totalHeight = _viewModel.ServerSetting.Options.Count() * list_rowHeight + 4;

            ListViewServer.HeightRequest = list_totalHeight;
        }

        protected override void OnAppearing()
        {
            // Re-reads the server setting state each time the page is shown.
            _viewModel.RefreshServerSettingsStatus();
        }

        /// <summary>
        /// Passes the tapped list item, which ServerSettingCommand expects as a
        /// SettingSelectorOption.
        /// </summary>
        void ServerClick(object? sender, ItemTappedEventArgs e)
        {
            ServerSettingCommand.Execute(e.Item);
        }

        void ServerCustomChanged(object? sender, TextChangedEventArgs e)
        {
            // Passes the whole TextChangedEventArgs, because the command compares the old and new
            // text.
            ServerSettingCustomChangedCommand.Execute(e);
        }

        void ServerCustomFocused(object? sender, FocusEventArgs e)
        {
            // Passes only the IsFocused flag, which the focused command casts to bool.
            ServerSettingCustomFocusedCommand.Execute(e.IsFocused);
        }

        void ServerCustomCompleted(object? sender, EventArgs e)
        {
            // The event args are only logged by the command.
            ServerCustomCompletedCommand.Execute(e);
        }

        void SyncClick(object? sender, ItemTappedEventArgs e)
        {
            SyncModeSettingCommand.Execute(e.Item);
        }

        /// <summary>
        /// Empties the custom server value and redraws the list. The setting is not saved here and
        /// no sign-out happens.
        /// </summary>
        private void CleanServerButtonClicked(object sender, EventArgs e)
        {
            var selectedEditableSetting = _viewModel.ServerSetting.Options.First(
                    opt => ((SettingSelectorOption)opt).EditableValue
                   );

            selectedEditableSetting.Value = "";

            _uiUtilities.RefreshListView(_viewModel.ServerSetting.Options);
        }
    }
}
