/*
 * A Xamarin.Forms page that holds the interviewer on a location check before the interview
 * continues. When the page appears, a command fetches the interview location context and hands it
 * to the view model. The view model may return a countdown, which drives a progress arc; when the
 * arc completes, Continue is enabled. Retry restarts location through the view model. Continue
 * stops location, saves the context and pops the page with a success or failure result, while
 * disappearing stops location and the hardware back button is swallowed.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Forms.ViewModels.Location;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.Location
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationValidationViewPage : ContentPage
    {
        /// <summary>
        /// Parameterless constructor resolves every dependency from the global resolver and
        /// forwards to the internal constructor, which takes them explicitly.
        /// </summary>
        public LocationValidationViewPage() : this(DependencyResolverProvider.Current.Resolve<ILogger>(),
            DependencyResolverProvider.Current.Resolve<ICommandFactory>(),
            DependencyResolverProvider.Current.Resolve<IMainNavigationPage>(),
            DependencyResolverProvider.Current.Resolve<IGetInterviewLocationContextFunction>(),
            DependencyResolverProvider.Current.Resolve<ILocationManager>(),
            DependencyResolverProvider.Current.Resolve<ISaveInterviewLocationContextFunction>())
        {
        }

        internal LocationValidationViewPage(ILogger logger,
            ICommandFactory commandFactory,
            IMainNavigationPage mainNavigationPage,
            IGetInterviewLocationContextFunction getInterviewLocationContextFunction,
            ILocationManager locationManager,
            ISaveInterviewLocationContextFunction saveInterviewLocationContextFunction)
        {
            // Every dependency is checked before any UI is built, so a missing one fails
            // construction rather than a later handler.
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(commandFactory, "commandFactory");
            Ensure.ArgumentNotNull(mainNavigationPage, "mainNavigationPage");
            Ensure.ArgumentNotNull(getInterviewLocationContextFunction, "getInterviewLocationContextFunction");
            Ensure.ArgumentNotNull(locationManager, "locationManager");
            Ensure.ArgumentNotNull(saveInterviewLocationContextFunction, "saveInterviewLocationContextFunction");

            // Must run before ProgressArc is used, since the named XAML elements are assigned
            // here.
            InitializeComponent();

            _logger = logger.ForContext(GetType());
            _locationManager = locationManager;
            _mainNavigationPage = mainNavigationPage;
            _saveInterviewLocationContextFunction = saveInterviewLocationContextFunction;

            // The casts throw if either resource key is missing or does not hold a Color.
            ProgressArc.SetArcBackgroundColor((Color)Application.Current.Resources["PrimaryDark"]);
            ProgressArc.SetArcColor((Color)Application.Current.Resources["PrimaryText"]);
            // Completion of the arc animation is what enables Continue, via OnCountdownFinished.
            ProgressArc.OnPercentageCompleted += OnCountdownFinished;

            // The same view model instance serves as binding context and as the state read by the
            // click handlers below.
            BindingContext = _viewModel = new LocationValidationViewModel(_logger, _locationManager);

            // Pairs the get function with OnGetInterviewLocationContextFunction, which receives
            // the InterviewLocationContext and starts the countdown.
            AppearingCommand = commandFactory.Create(_viewModel, nameof(AppearingCommand), getInterviewLocationContextFunction.Execute, OnGetInterviewLocationContextFunction);

            DisappearingCommand = commandFactory.Create(_viewModel, nameof(DisappearingCommand), _ =>
            {
                _viewModel.StopLocation();
            }, false);

            ContinueCommand = commandFactory.Create(_viewModel, nameof(ContinueCommand),
                async (InterviewLocationContext locationContext) =>
                {
                    _logger.Debug($"Executing Save Interview Location");

                    // The boolean save result picks both the ViewResultType and the message, e.g.
                    // false gives Failure with "Error Saving Location".
                    var result = _saveInterviewLocationContextFunction.Execute(locationContext);
                    var viewResult = new ViewResult(resultType: result ? ViewResultType.Success : ViewResultType.Failure
                        , message: result ? "Location Saved" : "Error Saving Location");

                    // The result travels back with the pop so the previous page can report the
                    // outcome.
                    await _mainNavigationPage.PopAsync(viewResult).ConfigureAwait(false);
                }, false);
        }

        public ICommand AppearingCommand { get; protected set; }

        public ICommand DisappearingCommand { get; protected set; }

        public ICommand ContinueCommand { get; protected set; }

        internal LocationValidationViewModel _viewModel;

        private readonly ILogger _logger;
        private readonly ILocationManager _locationManager;
        private readonly IMainNavigationPage _mainNavigationPage;
        private readonly ISaveInterviewLocationContextFunction _saveInterviewLocationContextFunction;

        protected override void OnAppearing()
        {
            _logger.Debug("Executing OnAppearing");

            // OnAppearing returns at once and the command runs after 200 ms; inside Task.Run there
            // is no synchronization context, so it executes on a thread-pool thread.
            Task.Run(async () =>
            {
                await Task.Delay(200).ConfigureAwait(true);
                AppearingCommand.Execute(this);
            });
        }

        protected override void OnDisappearing()
        {
            _logger.Debug("Executing OnDisappearing");
            DisappearingCommand.Execute(null);
        }

        private void OnGetInterviewLocationContextFunction(InterviewLocationContext locationContext)
        {
            _logger.Debug("Executing OnGetInterviewLocationContextFunction");

            // A null countdown leaves the arc idle, so Continue is not enabled by the timer in
            // that case.
            var countdown = _viewModel.LoadInterviewLocationContext(locationContext);

            if (countdown != null)
            {
                // For a countdown of 5, the arc animates to 100 percent over 5 seconds and then
                // raises OnPercentageCompleted.
                ProgressArc.SetPercentage(100, TimeSpan.FromSeconds(seconds: (int)countdown));
            }
        }

        private void OnCountdownFinished(object sender, EventArgs eventArgs)
        {
            _logger.Debug("Executing OnCountdownFinished");

            // The flag alone does not update the screen; RefreshViewData pushes it to the bound
            // view, and the arc is then reset for a later run.
            _viewModel.LocationStatusData.CanContinue = true;

            _viewModel.RefreshViewData();

            ProgressArc.Reset();
        }

        internal void OnRetryButtonClicked(object sender, EventArgs e)
        {
            if (_viewModel.LocationStatusData.CanRetry)
            {
                _logger.Debug("Executing OnRetryButtonClicked");
                // Starts a new location attempt without waiting for it to finish; the click is
                // ignored unless CanRetry is set.
                _viewModel.StartLocationAsync().ConfigureAwait(false);
            }
        }

        internal void OnContinueButtonClicked(object sender, EventArgs e)
        {
            if (_viewModel.LocationStatusData.CanContinue)
            {
                _logger.Debug("Executing OnContinueButtonClicked");
                // Location updates are stopped before the current context is handed to
                // ContinueCommand for saving.
                _viewModel.StopLocation();
                ContinueCommand.Execute(_viewModel.LocationStatusData.InterviewLocationContext);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the hardware back button does not
            // navigate away from this page.
            return CancelDeviceBackButton;
        }

        internal static bool CancelDeviceBackButton
        {
            get { return true; }
        }
    }
}
