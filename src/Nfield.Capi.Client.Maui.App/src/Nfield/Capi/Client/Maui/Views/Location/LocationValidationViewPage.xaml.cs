/*
 * Drives a location check screen that gathers the interview location, shows a countdown on a
 * progress arc and then lets the interviewer continue. When the page appears, a command fetches
 * the interview location context and hands it to the view model. The view model returns an
 * optional countdown duration, and the arc animates toward 100 percent over that time. When the
 * arc finishes, Continue is enabled. Continue stops location updates, saves the context and pops
 * the page with a success or error result. Leaving the page stops location updates, and the device
 * back button is consumed.
 */
using CommunityToolkit.Maui.Extensions;
using Serilog;
using System;
using System.Windows.Input;
using TordeRia;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.ViewModels;
using Nfield.Capi.Client.Maui.ViewModels.Location;
using Nfield.Capi.Client.Maui.Views.CustomComponents;
using TordeRia.DependencyInjection;
using System.Drawing;
using ILocationManager = Nfield.Capi.Client.Core.FormsInterfaces.ILocationManager;

namespace Nfield.Capi.Client.Maui.Views.Location
{
    public partial class LocationValidationViewPage
    {
        /// <summary>
        /// Serves as both the binding context and the owner passed to each command factory call.
        /// Its LocationStatusData flags decide whether the retry and continue taps do anything.
        /// </summary>
        internal LocationValidationViewModel _viewModel;
        private readonly ILogger _logger;
        private readonly ILocationManager _locationManager;
        private readonly IMainNavigationPage _mainNavigationPage;
        private readonly ISaveInterviewLocationContextFunction _saveInterviewLocationContextFunction;

        public ICommand AppearingCommand { get; protected set; }
        public ICommand DisappearingCommand { get; protected set; }
        public ICommand ContinueCommand { get; protected set; }

        /// <summary>
        /// Resolves every dependency from the global resolver, so the page can be built without
        /// arguments. It then delegates to the internal constructor, which does all the setup.
        /// </summary>
        public LocationValidationViewPage() :
            this(
                DependencyResolverProvider.Current.Resolve<ILogger>(), 
                DependencyResolverProvider.Current.Resolve<ICommandFactory>(),
                DependencyResolverProvider.Current.Resolve<IMainNavigationPage>(),
                DependencyResolverProvider.Current.Resolve<IGetInterviewLocationContextFunction>(),
                DependencyResolverProvider.Current.Resolve<ILocationManager>(),
                DependencyResolverProvider.Current.Resolve<ISaveInterviewLocationContextFunction>()
                ){}

        internal LocationValidationViewPage(
            ILogger logger,
            ICommandFactory commandFactory,
            IMainNavigationPage mainNavigationPage,
            IGetInterviewLocationContextFunction getInterviewLocationContextFunction,
            ILocationManager locationManager,
            ISaveInterviewLocationContextFunction saveInterviewLocationContextFunction)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
            Ensure.ArgumentNotNull(getInterviewLocationContextFunction, nameof(getInterviewLocationContextFunction));
            Ensure.ArgumentNotNull(locationManager, nameof(locationManager));
            Ensure.ArgumentNotNull(saveInterviewLocationContextFunction, nameof(saveInterviewLocationContextFunction));

            // Must run before ProgressArc is used, because the arc is an element created by the
            // page markup.
            InitializeComponent();
            _logger = logger.ForContext(GetType());
            _locationManager = locationManager;
            _mainNavigationPage = mainNavigationPage;
            _saveInterviewLocationContextFunction = saveInterviewLocationContextFunction;
            ProgressArc.SetArcBackgroundColor((Microsoft.Maui.Graphics.Color)Application.Current.Resources["PrimaryDark"]);
            ProgressArc.SetArcColor((Microsoft.Maui.Graphics.Color)Application.Current.Resources["PrimaryText"]);
            // Ties the end of the countdown to enabling Continue; see OnCountdownFinished.
            ProgressArc.OnPercentageCompleted += OnCountdownFinished;

            BindingContext = _viewModel = new LocationValidationViewModel(_logger, _locationManager);

            // Fetches the context with the busy indicator shown and passes the result to
            // OnGetInterviewLocationContextFunction. The page's Dispatcher is handed to the
            // factory along with the callback.
            AppearingCommand = commandFactory.Create<InterviewLocationContext>(_viewModel, nameof(AppearingCommand), getInterviewLocationContextFunction.Execute,
                OnGetInterviewLocationContextFunction, showBusy: true, this.Dispatcher);
            DisappearingCommand = commandFactory.Create(_viewModel, nameof(DisappearingCommand), _ =>
            {
                _viewModel.StopLocation();
            }, showBusy: false);
            ContinueCommand = commandFactory.Create<InterviewLocationContext>(_viewModel, nameof(ContinueCommand),
                async locationContext =>
                {
                    _logger.Debug("Executing Save Interview Location");

                    // The boolean save result selects both the result type and the message. True
                    // gives Success with "Location Saved", and false gives Error with "Error
                    // Saving Location". The pop then carries that result back.
                    bool saveResult = _saveInterviewLocationContextFunction.Execute(locationContext);
                    ViewResult viewResult = new(
                        saveResult ? ViewResultType.Success : ViewResultType.Error,
                        saveResult ? "Location Saved" : "Error Saving Location");

                    await _mainNavigationPage.PopAsync(viewResult, true).ConfigureAwait(false);
                    
                }, false);
        }

        protected override void OnAppearing()
        {
            _logger.Debug("Executing OnAppearing");
            // Passes the page itself as the command parameter, and the fetched context arrives
            // through the command's callback.
            AppearingCommand.Execute(this);
        }

        protected override void OnDisappearing()
        {
            _logger.Debug("Executing OnDisappearing");
            // Stops location updates whenever the page is left, whether through Continue or
            // otherwise.
            DisappearingCommand.Execute(null);
        }

        private void OnGetInterviewLocationContextFunction(InterviewLocationContext locationContext)
        {
            _logger.Debug("Executing OnGetInterviewLocationContextFunction");
            
            // A null duration means no countdown is started here, so the arc never enables
            // Continue for this load. For example, a value of 30 animates the arc to 100 percent
            // over 30 seconds.
            int? durationInSeconds = _viewModel.LoadInterviewLocationContext(locationContext);
            if(durationInSeconds != null)
                ProgressArc.SetPercentage(100, TimeSpan.FromSeconds(durationInSeconds.Value));
        }
        
        private void OnCountdownFinished(object sender, EventArgs eventArgs)
        {
            _logger.Debug("Executing OnCountdownFinished");
            // Reaching 100 percent is the point at which Continue becomes allowed. RefreshViewData
            // pushes the changed flag to the view, and Reset clears the arc so it can run another
            // countdown.
            _viewModel.LocationStatusData.CanContinue = true;
            _viewModel.RefreshViewData();
            ProgressArc.Reset();
        }
      
        internal void OnRetryButtonClicked(object sender, EventArgs e)
        {
            // Taps are ignored unless the view model allows a retry. The restart task is started
            // without being awaited.
            if (_viewModel.LocationStatusData.CanRetry)
            {
                _logger.Debug("Executing OnRetryButtonClicked");
                _viewModel.StartLocationAsync().ConfigureAwait(false);
            }
        }

        internal void OnContinueButtonClicked(object sender, EventArgs e)
        {
            if (_viewModel.LocationStatusData.CanContinue)
            {
                _logger.Debug("Executing OnContinueButtonClicked");
                // Location updates stop before the current context is passed to ContinueCommand
                // for saving.
                _viewModel.StopLocation();
                ContinueCommand.Execute(_viewModel.LocationStatusData.InterviewLocationContext);
            }
        }

        /// <summary>
        /// Returning true consumes the press, so the device back button does not leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed() => CancelDeviceBackButton;

        internal static bool CancelDeviceBackButton => true;
    }
}
