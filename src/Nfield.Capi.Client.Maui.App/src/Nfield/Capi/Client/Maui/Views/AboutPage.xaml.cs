/*
 * Code-behind for the about page. The constructor checks its dependencies, builds an
 * AboutViewModel and binds the page to it. The click handlers either toggle the version info in
 * that view model or open external links through the MAUI launcher.
 */
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.AppUpdates;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.ViewModels.Settings;
using TordeRia;
using System;
using System.Windows.Input;
using Serilog;

#pragma warning disable CA1816

namespace Nfield.Capi.Client.Maui.Views
{
    public partial class AboutPage
    {
        private readonly AboutViewModel _viewModel;
        private readonly ILatestAppVersionInfoGetter _latestAppVersionInfoGetter;
        private readonly ILogger _logger;
        /// <summary>
        /// Counts taps on the info element; InfoClick resets it to zero after every fifth tap.
        /// </summary>
        private int _timesClicked;

        public ICommand ShowMoreInfoCommand { get; }

        public AboutPage(
            ILogger logger,
            ISettingsManager settingsManager,
            ICommandFactory commandFactory,
            IDeviceInformation deviceInformation,
            IEnvironmentFuncs environmentFuncs,
            ILatestAppVersionInfoGetter latestAppVersionInfoGetter)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(deviceInformation, nameof(deviceInformation));
            Ensure.ArgumentNotNull(latestAppVersionInfoGetter, nameof(latestAppVersionInfoGetter));
            Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));

            InitializeComponent();
            // This logger is scoped to this page type and shared with the view model and the
            // command.
            _logger = logger.ForContext(typeof(AboutPage)); 
            _viewModel = new AboutViewModel(_logger, settingsManager, commandFactory, environmentFuncs, deviceInformation, latestAppVersionInfoGetter);
            _latestAppVersionInfoGetter = latestAppVersionInfoGetter;
            BindingContext = _viewModel;

            _timesClicked = 0;
            // The command toggles the same version info as five taps do; its parameter is only
            // logged.
            ShowMoreInfoCommand = commandFactory.Create(_viewModel, "ShowMoreInfoCommand", e =>
            {
                _logger.Debug($"Running ShowMoreInfoCommand params: {e}");
                _viewModel.SwitchVersionInfo();
            });
        }

        internal void InfoClick(object sender, System.EventArgs e)
        {
            // Because of the pre-increment, the toggle fires when the count reaches 5, on the
            // fifth tap. The count then returns to zero, so the next toggle needs five more taps.
            if (++_timesClicked >= 5)
            {
                _logger.Debug($"InfoClicked {_timesClicked} times");
                _timesClicked = 0;

                _viewModel.SwitchVersionInfo();
            }
        }

        internal void PrivacyPolicyUriClick(object sender, System.EventArgs e)
        {
            // The returned task is not awaited, so the handler returns at once. The Uri
            // constructor throws if the string is null or not an absolute URI.
            Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(_viewModel.PrivacyPolicyUri));
        }

        internal void ChinaIcpNumberClick(object sender, System.EventArgs e)
        {
            Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(StringResources.china_icp_number_uri));
        }

        internal void NewVersionClick(object sender, System.EventArgs e)
        {
            // The latest version is fetched from the getter at click time rather than read from a
            // stored value.
            Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(_latestAppVersionInfoGetter.GetAppLastVersion().DownloadUrl));
        }

        protected override void OnAppearing()
        {
            // Refills the version and device details every time the page is shown.
            _viewModel.FillVersionAndDeviceInfo();
        }
    }
}
