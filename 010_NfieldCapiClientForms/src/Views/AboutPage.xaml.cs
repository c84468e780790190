/*
 * Code-behind for an about screen. The constructor checks its dependencies, builds the view model
 * and binds the page to it. It also exposes a command that toggles the version info display. Tap
 * handlers open external URIs through the platform launcher, and five taps on the info element
 * toggle the same display. Each time the page appears it refreshes the version and device details.
 */
using Nfield.Capi.Client.Core.AppUpdates;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.ViewModels;
using Nfield.Capi.Client.Forms.ViewModels.Settings;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TordeRia;
using Serilog;
using Nfield.Capi.Client.Core.Extensions;

namespace Nfield.Capi.Client.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage
    {
        /// <summary>
        /// Shared by the XAML bindings, the command and every click handler, so they all act on one
        /// state.
        /// </summary>
        private readonly AboutViewModel _viewModel;
        private readonly ILatestAppVersionInfoGetter _latestAppVersionInfoGetter;
        private readonly ILogger _logger;
        /// <summary>
        /// Counts info taps since the last toggle and is reset to zero each time it reaches five.
        /// </summary>
        private int _timesClicked;

        public ICommand ShowMoreInfoCommand { get; }

        public AboutPage(ILogger logger, ISettingsManager settingsManager, ICommandFactory commandFactory,
            IDeviceInformation deviceInformation, ILatestAppVersionInfoGetter latestAppVersionInfoGetter)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(deviceInformation, nameof(deviceInformation));
            Ensure.ArgumentNotNull(latestAppVersionInfoGetter, nameof(latestAppVersionInfoGetter));

            InitializeComponent();
            // Made before the view model so that both the page and the view model log with this
            // page's context.
            _logger = logger.ForContext<AboutPage>();
            _viewModel = new AboutViewModel(_logger, settingsManager, commandFactory, deviceInformation, latestAppVersionInfoGetter);
            _latestAppVersionInfoGetter = latestAppVersionInfoGetter;
            BindingContext = _viewModel;
            _timesClicked = 0;
            ShowMoreInfoCommand = commandFactory.Create(_viewModel, "ShowMoreInfoCommand",
                (e) =>
                {
                    _logger.Debug($"Running ShowMoreInfoCommand params: {e}");
                    _viewModel.SwitchVersionInfo();
                });
        }

        void InfoClick(object sender, EventArgs e)
        {
            // Pre-increment means the fifth tap makes the count 5, toggles and resets, so the
            // sixth tap starts a new count at 1.
            if (++_timesClicked >= 5)
            {
                _logger.Debug($"InfoClicked {_timesClicked} times");
                _timesClicked = 0;
                _viewModel.SwitchVersionInfo();
            }
        }

        void PrivacyPolicyUriClick(object sender, EventArgs e)
        {
            Xamarin.Essentials.Launcher.OpenAsync(new Uri(_viewModel.PrivacyPolicyUri));
        }

        void ChinaIcpNumberClick(Object sender, EventArgs e)
        {
            Xamarin.Essentials.Launcher.OpenAsync(new Uri(Resources.StringResources.china_icp_number_uri));
        }

        void NewVersionClick(object sender, EventArgs e)
        {
            // Asks the getter for the latest version on every click rather than caching it, then
            // opens its download URL.
            Xamarin.Essentials.Launcher.OpenAsync(new Uri(_latestAppVersionInfoGetter.GetAppLastVersion().DownloadUrl));
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, not only the first, so the shown details are rebuilt each
            // time.
            _viewModel.FillVersionAndDeviceInfo();
        }
    }
}
