/*
 * Builds the app's root tab container: it checks each injected service, builds the schedule list,
 * survey list and sync pages in a fixed order that the TabbedPages enum indexes into, and opens on
 * the survey list. Initialize can move to another tab using a TabbedPageParameter, and it passes
 * that parameter on only when the sync tab is chosen. On appearing, a missing interviewer id sends
 * the user to sign-in; otherwise the page goes to RefreshTabbedPage on the UI utilities. Incoming
 * view results go to the sync page, and the back button opens the exit dialog.
 */
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Forms.ViewModels;
using Nfield.Capi.Client.Forms.ViewModels.Root;
using TordeRia;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Serilog;

namespace Nfield.Capi.Client.Forms.Views.Root
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootTabbedPage : TabbedPage, IExpectResult, IExtraInit
    {
        /// <summary>
        /// Set by Initialize and reset to null by the constructor and OnDisappearing, so a
        /// parameter does not outlive the showing it was given for.
        /// </summary>
        internal TabbedPageParameter InitParameters;
        private readonly IDialogs _dialogs;
        private readonly IMainNavigationPage _navigationPage;
        private readonly ICurrentUser _currentUser;
        private readonly IUiUtilities _uiUtilities;

        /// <summary>
        /// Each value is an index into Children and must match the order of the Children.Add calls
        /// in the constructor; changing one without the other selects the wrong tab.
        /// </summary>
        public enum TabbedPages
        {
            ScheduleList = 0,
            SurveyList = 1,
            Sync = 2,
        }

        public RootScheduleListPage RootScheduleListPage { get; }
        public RootSurveyListPage RootSurveyListPage { get; }
        public RootSyncPage RootSyncPage { get; }

        public RootTabbedPage(
            ILogger logger,
            IMainNavigationPage mainNavigationPage,
            ICommandFactory commandFactory,
            IGetSurveysFunction getSurveysFunction,
            IGetSurveyFunction getSurveyFunction,
            ISettingsManager settingsManager,
            IInterviewWriter interviewWriter,
            IPrepareInterviewingFunction prepareInterviewingFunction,
            IDiscardOngoingInterviewDataFunction discardOngoingInterviewDataFunction,
            IDisplayPdfDocumentFunction displayPdfDocumentFunction,
            IGetAppointmentsFunction getAppointmentsFunction,
            IGetLastFullSyncFunction getLastFullSyncFunction,
            ILocationManager locationManager,
            IUiUtilities uiUtilities,
            IDialogs dialogs,
            IAppCenterEventTraker appCenterEventTraker,
            ICurrentUser currentUser)
        {
            // Every dependency is checked before InitializeComponent, so a missing service stops
            // construction before any child page exists.
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
            Ensure.ArgumentNotNull(getSurveysFunction, nameof(getSurveysFunction));
            Ensure.ArgumentNotNull(getSurveyFunction, nameof(getSurveyFunction));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(interviewWriter, nameof(interviewWriter));
            Ensure.ArgumentNotNull(prepareInterviewingFunction, nameof(prepareInterviewingFunction));
            Ensure.ArgumentNotNull(discardOngoingInterviewDataFunction, nameof(discardOngoingInterviewDataFunction));
            Ensure.ArgumentNotNull(displayPdfDocumentFunction, nameof(displayPdfDocumentFunction));
            Ensure.ArgumentNotNull(getAppointmentsFunction, nameof(getAppointmentsFunction));
            Ensure.ArgumentNotNull(getLastFullSyncFunction, nameof(getLastFullSyncFunction));
            Ensure.ArgumentNotNull(locationManager, nameof(locationManager));
            Ensure.ArgumentNotNull(uiUtilities, nameof(uiUtilities));
            Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
            Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            InitializeComponent();

            var viewModel = new RootTabbedViewModel();
            BindingContext = viewModel;

            _dialogs = dialogs;
            _navigationPage = mainNavigationPage;
            _currentUser = currentUser;
            _uiUtilities = uiUtilities;

            // Each child page gets only the subset of services it takes; the shared logger,
            // command factory, settings manager and current user are passed to all three.
            RootScheduleListPage = new RootScheduleListPage(
                logger,
                commandFactory,
                getAppointmentsFunction,
                prepareInterviewingFunction,
                settingsManager,
                _currentUser,
                getSurveyFunction);

            RootSurveyListPage = new RootSurveyListPage(
                logger,
                _dialogs,
                commandFactory,
                getSurveysFunction,
                settingsManager,
                interviewWriter,
                prepareInterviewingFunction,
                discardOngoingInterviewDataFunction,
                displayPdfDocumentFunction,
                locationManager,
                _currentUser,
                appCenterEventTraker,
                uiUtilities);

            RootSyncPage = new RootSyncPage(
                logger,
                commandFactory,
                getLastFullSyncFunction,
                mainNavigationPage,
                dialogs,
                settingsManager,
                _currentUser);

            // The add order gives the schedule list index 0, the survey list 1 and sync 2,
            // matching TabbedPages.
            Children.Add(RootScheduleListPage);
            Children.Add(RootSurveyListPage);
            Children.Add(RootSyncPage);

            InitParameters = null;
            // With no parameter yet, the survey list is the default tab.
            CurrentPage = Children[(int)TabbedPages.SurveyList];
        }

        public async Task ProcessResultAsync(ViewResult viewResult)
        {
            // Every result is forwarded to the sync page, whichever tab is current.
            await RootSyncPage.ProcessResult(viewResult).ConfigureAwait(false);
        }

        public void Initialize(dynamic parameter)
        {
            // The runtime type is checked before the cast below; a null parameter already fails at
            // the GetType call on the dynamic value.
            Ensure.ParameterTypeIsSupported(parameter.GetType(), new[] { typeof(TabbedPageParameter) });

            InitParameters = parameter as TabbedPageParameter;
            CurrentPage = GetPageToDisplay();

            // Reference comparison with the sync child: a ChildrenTab of 2 selects sync and
            // initializes it with the parameter, while 0 or 1 leaves the sync page untouched.
            if (ReferenceEquals(CurrentPage, Children[(int)TabbedPages.Sync]))
            {
                RootSyncPage.Initialize(InitParameters);
            }
        }

        protected override async void OnAppearing()
        {
            // The logic lives in the Task-returning AppearingAsync so it can be awaited directly,
            // while this override keeps the void signature Xamarin.Forms expects;
            // ConfigureAwait(true) resumes on the captured context.
            await AppearingAsync().ConfigureAwait(true);
        }

        protected override bool OnBackButtonPressed()
        {
            return BackButtonPressed();
        }

        internal async Task AppearingAsync()
        {
            base.OnAppearing();

            // A null or empty interviewer id means nobody is signed in, so the user is sent to
            // sign-in and the tab refresh is skipped.
            if (string.IsNullOrEmpty(_currentUser.InterviewerId))
            {
                await _navigationPage.NavigateTo(NavigationItemId.SignIn).ConfigureAwait(false);
                return;
            }

            _uiUtilities.RefreshTabbedPage(this);
        }

        protected override void OnDisappearing()
        {
            InitParameters = null;
        }

        private Page GetPageToDisplay()
        {
            // Out-of-range tabs fall back to the survey list: with three children, a ChildrenTab
            // of -1 or 3 both return index 1, as does a null parameter.
            if (InitParameters == null || InitParameters.ChildrenTab < 0 || InitParameters.ChildrenTab >= Children.Count)
            {
                return Children[(int)TabbedPages.SurveyList];
            }

            return Children[(int)InitParameters.ChildrenTab];
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the back press was handled, so the root page is not
        /// popped and the exit dialog is shown instead.
        /// </summary>
        internal bool BackButtonPressed()
        {
            _dialogs.ShowExit();
            return true;
        }
    }
}
