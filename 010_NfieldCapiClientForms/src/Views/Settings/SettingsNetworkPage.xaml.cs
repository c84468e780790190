/*
 * Builds the network settings screen and ties its XAML events to commands. The constructor checks
 * its arguments, creates the view model and sizes the server list to fit its options, then binds
 * the page to that view model. Each event handler turns its event into one command argument and
 * runs that command. Server commands write the server setting through the settings manager and can
 * hand an option to the view model's SelectNewSettingAndSignOutAsync; the sync mode command writes
 * its setting and redraws its list.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Forms.Commands;
using Nfield.Capi.Client.Forms.Models.Settings;
using Nfield.Capi.Client.Forms.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public partial class SettingsNetworkPage
    {
        /// <summary>
        /// Created once in the constructor and used as the BindingContext, so the commands and the
        /// XAML bindings share the same instance.
        /// </summary>
        internal readonly SettingsNetworkViewModel _viewModel;
        private readonly Serilog.ILogger _logger;
        private readonly IAppCenterEventTraker _appCenterWrapper;

        public ICommand ServerSettingCommand { get; }
        public ICommand ServerSettingCustomChangedCommand { get; }
        public ICommand ServerSettingCustomFocusedCommand { get; }
        public ICommand ServerCustomCompletedCommand { get; }
        public ICommand SyncModeSettingCommand { get; }

        public SettingsNetworkPage(
            Serilog.ILogger logger,
            IAppCenterEventTraker appCenterWrapper,
            ICommandFactory commandFactory,
            IClientSessionProvider clientSessionProvider,
            ISettingsManager settingsManager,
            Core.Business.ISignOutFunction signOutFunction,
            Forms.UI.IUiUtilities uiUtilities,
            Capi.Client.Core.ClientData.ICurrentUser currentUser)
        {
            // Every dependency is checked before InitializeComponent, so a null argument stops
            // construction before any UI or view model is built.
            TordeRia.Ensure.ArgumentNotNull(logger, nameof(logger));
            TordeRia.Ensure.ArgumentNotNull(appCenterWrapper, nameof(appCenterWrapper));
            TordeRia.Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            TordeRia.Ensure.ArgumentNotNull(clientSessionProvider, nameof(clientSessionProvider));
            TordeRia.Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            TordeRia.Ensure.ArgumentNotNull(signOutFunction, nameof(signOutFunction));
            TordeRia.Ensure.ArgumentNotNull(uiUtilities, nameof(uiUtilities));
            TordeRia.Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            InitializeComponent();

            _appCenterWrapper = appCenterWrapper;

            // Tags every log entry from this page with the page's runtime type.
            _logger = logger.ForContext(GetType());
            _viewModel = new SettingsNetworkViewModel(
                _appCenterWrapper,
                clientSessionProvider,
                settingsManager,
                signOutFunction,
                uiUtilities,
                currentUser)
            {
                HasShadow = true
            };

            // Must run after InitializeComponent, which creates ListViewServer, and after
            // _viewModel is set, because it counts the server options.
            SetDynamicHeightForServerSelector();

            BindingContext = _viewModel;

            ServerSettingCommand = commandFactory.Create(_viewModel, nameof(ServerSettingCommand), async item =>
            {
                var selectedSetting = item as SettingSelectorOption;
                // A tapped item that is not a SettingSelectorOption is ignored without logging.
                if (selectedSetting == null)
                {
                    return;
                }

                _logger.Debug($"Running {nameof(ServerSettingCommand)} params: {item}");

                // The new value is saved before the view model is asked to select it.
                settingsManager.SetSetting(_viewModel.ServerSetting.Key, selectedSetting.Value);
                await _viewModel.SelectNewSettingAndSignOutAsync(selectedSetting).ConfigureAwait(false);
            });

            ServerSettingCustomChangedCommand = commandFactory.Create(
                _viewModel,
                nameof(ServerSettingCustomChangedCommand),
                textChanged =>
                {
                    _logger.Debug($"Running {nameof(ServerSettingCustomChangedCommand)} params: {textChanged}");
                    var args = (TextChangedEventArgs)textChanged;
                    // Nothing is saved unless both the old and the new text are non-null, for
                    // example when the entry had no previous text.
                    if (args.OldTextValue != null && args.NewTextValue != null)
                    {
                        // Saves the editable option's current Value, not the text from args. First
                        // throws if no option is editable.
                        var customSetting = _viewModel.ServerSetting.Options.First(opt => ((SettingSelectorOption)opt).EditableValue);
                        settingsManager.SetSetting(_viewModel.ServerSetting.Key, customSetting.Value);
                    }
                });

            ServerSettingCustomFocusedCommand = commandFactory.Create(
                _viewModel,
                nameof(ServerSettingCustomFocusedCommand),
                focus =>
                {
                    _logger.Debug($"Running {nameof(ServerSettingCustomFocusedCommand)} params: {focus}");

                    var currentCustomSetting =
                        _viewModel.ServerSetting.Options.First(opt => ((SettingSelectorOption)opt).EditableValue);
                    // The unboxing cast works because ServerCustomFocused passes the boolean
                    // e.IsFocused. Saving happens only when the entry gains focus while the
                    // editable option is not yet selected.
                    if ((bool)focus && !currentCustomSetting.Selected)
                    {
                        settingsManager.SetSetting(_viewModel.ServerSetting.Key, currentCustomSetting.Value);

                        // Refresh UI for Old selection
                        uiUtilities.RefreshSelectableListView(_viewModel.ServerSetting.Options, currentCustomSetting);
                    }
                });

            ServerCustomCompletedCommand = commandFactory.Create(
                _viewModel,
                nameof(ServerCustomCompletedCommand),
                async sender =>
                {
                    _logger.Debug($"Running {nameof(ServerCustomCompletedCommand)} params: {sender}");

                    // Nothing is saved here. The editable option goes straight to the view model,
                    // unlike ServerSettingCommand.
                    var customSetting =
                        _viewModel.ServerSetting.Options.First(opt => ((SettingSelectorOption)opt).EditableValue);
                    await _viewModel.SelectNewSettingAndSignOutAsync(customSetting).ConfigureAwait(false);
                });

            SyncModeSettingCommand = commandFactory.Create(
              _viewModel,
              nameof(SyncModeSettingCommand),
              item =>
              {
                  _logger.Debug($"Running {nameof(SyncModeSettingCommand)} params: {item}");

                  var selectedSetting = item as SettingSelectorOption;
                  // The value is saved before the list is refreshed, so the refresh shows the new
                  // selection.
                  settingsManager.SetSetting(_viewModel.SyncModeSetting.Key, selectedSetting.Value);

                  // Refresh UI with new selection
                  uiUtilities.RefreshSelectableListView(_viewModel.SyncModeSetting.Options, selectedSetting);
              });
        }

        /// <summary>
        /// Takes RowHeight from the ListViewSelector style and multiplies it by the option count,
        /// plus 4. For example, 5 options with RowHeight 44 give 5 × 44 + 4 = 224. The unboxing
        /// cast works only if the setter's value is a boxed int.
        /// </summary>
        private void SetDynamicHeightForServerSelector()
        {
            var selectorRowHeight = ((Style)Application.Current.Resources["ListViewSelector"]).Setters
                .FirstOrDefault(s => s.Property.PropertyName == "RowHeight").Value;
            var listHeight = _viewModel.ServerSetting.Options.Count() * (int)selectorRowHeight + 4; // To avoid scroll
            ListViewServer.HeightRequest = listHeight;
        }

        protected override void OnAppearing()
        {
            // Runs each time the page is shown, so the server status is reloaded rather than kept
            // from the last visit.
            _viewModel.RefreshServerSettingsStatus();
        }

        /// <summary>
        /// Passes only the tapped item, which ServerSettingCommand expects as a
        /// SettingSelectorOption.
        /// </summary>
        private void ServerClick(object sender, ItemTappedEventArgs e) => ServerSettingCommand.Execute(e.Item);

        /// <summary>
        /// Passes the whole TextChangedEventArgs, because the command reads both the old and the
        /// new text.
        /// </summary>
        private void ServerCustomChanged(object sender, TextChangedEventArgs e) => ServerSettingCustomChangedCommand.Execute(e);

        private void ServerCustomFocused(object sender, FocusEventArgs e) => ServerSettingCustomFocusedCommand.Execute(e.IsFocused);

        private void ServerCustomCompleted(object sender, EventArgs e) => ServerCustomCompletedCommand.Execute(e);

        private void SyncClick(object sender, ItemTappedEventArgs e) => SyncModeSettingCommand.Execute(e.Item);
    }
}
