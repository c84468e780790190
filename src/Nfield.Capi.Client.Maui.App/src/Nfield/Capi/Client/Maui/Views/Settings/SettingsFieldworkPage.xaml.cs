/*
 * Fieldwork settings page that builds its view model from injected services, turns four of the
 * view model's actions into commands through the command factory, and then binds itself to that
 * view model. Each setting has a tap handler and a checkbox-change handler, and both pass their
 * event arguments to the same command. InitializeComponent runs before the view model and commands
 * are created, and the binding context is assigned last.
 */
using Nfield.Capi.Client.Maui.ViewModels.Settings;
using Microsoft.Maui.Controls.Xaml;
using System;
using Serilog;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;

namespace Nfield.Capi.Client.Maui.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsFieldworkPage : ContentPage
    {
        /// <summary>
        /// Built once in the constructor; all four commands route to it and it becomes the page's
        /// binding context.
        /// </summary>
        private readonly SettingsFieldworkViewModel _viewModel;

        #region Binding Methods
        public System.Windows.Input.ICommand CopyAddressSettingCommand { get; }
        public System.Windows.Input.ICommand ScrollToPreviousSettingCommand { get; }
        public System.Windows.Input.ICommand KeyboardBehaviorClickSettingCommand { get; }
        public System.Windows.Input.ICommand UseOldQuotaPageClickSettingCommand { get; }
        #endregion

        /// <summary>
        /// Each dependency goes through Ensure.ArgumentNotNull before any UI or view model is
        /// built; the logger is scoped to this page's type before it is handed to the view model.
        /// </summary>
        public SettingsFieldworkPage(ILogger logger, ICommandFactory commandFactory, ISettingsManager settingsManager, IMainNavigationPage navigationPagesList)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(navigationPagesList, nameof(navigationPagesList));

            InitializeComponent();

            // Set ViewModel for this contentPage
            _viewModel = new SettingsFieldworkViewModel(logger.ForContext(GetType()), navigationPagesList, settingsManager)
            {
                HasShadow = true
            };

            // Set CommandFactory
            CopyAddressSettingCommand = commandFactory.Create(_viewModel, "CopyAddressSettingCommand", _viewModel.CopyAddressSettingCommand);
            ScrollToPreviousSettingCommand = commandFactory.Create(_viewModel, "ScrollToPreviousSettingCommand", _viewModel.ScrollToPreviousSettingCommand);
            // These lambdas cast the parameter with "as", so a parameter that is not EventArgs
            // reaches the view model as null; CheckedChangedEventArgs derives from EventArgs, so
            // both handlers' arguments pass through.
            KeyboardBehaviorClickSettingCommand = commandFactory.Create(_viewModel, "KeyboardBehaviorClickSettingCommand", (item) => { _viewModel.KeyboardBehaviorClickSettingCommand(item as EventArgs); });
            UseOldQuotaPageClickSettingCommand = commandFactory.Create(_viewModel, "UseOldQuotaPageClickSettingCommand", (item) => { _viewModel.UseOldQuotaPageClickSettingCommand(item as EventArgs); });

            // Bind BindingContext
            BindingContext = _viewModel;
        }

        #region Private UI Methods
        private void CopyAddressClick(object sender, EventArgs e)
        {
            CopyAddressSettingCommand.Execute(e);
        }

        /// <summary>
        /// A checkbox change reuses the tap's command, so both gestures reach one view model action
        /// with different argument types.
        /// </summary>
        private void CopyAddressCheck(object sender, CheckedChangedEventArgs e)
        {
            CopyAddressSettingCommand.Execute(e);
        }

        private void ScrollToPreviousClick(object sender, EventArgs e)
        {
            ScrollToPreviousSettingCommand.Execute(e);
        }

        private void ScrollToPreviousCheck(object sender, CheckedChangedEventArgs e)
        {
            ScrollToPreviousSettingCommand.Execute(e);
        }

        private void KeyboardBehaviorClick(object sender, EventArgs e)
        {
            KeyboardBehaviorClickSettingCommand.Execute(e);
        }

        private void KeyboardBehaviorCheck(object sender, CheckedChangedEventArgs e)
        {
            KeyboardBehaviorClickSettingCommand.Execute(e);
        }

        private void UseOldQuotaPageClick(object sender, EventArgs e)
        {
            UseOldQuotaPageClickSettingCommand.Execute(e);
        }

        private void UseOldQuotaPageCheck(object sender, CheckedChangedEventArgs e)
        {
            // Same pairing as the other settings: this toggle and the tap above both run one
            // command.
            UseOldQuotaPageClickSettingCommand.Execute(e);
        }
        #endregion
    }
}
