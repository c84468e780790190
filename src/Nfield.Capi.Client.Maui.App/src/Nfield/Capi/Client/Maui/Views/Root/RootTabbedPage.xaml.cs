/*
 * Hosts three tabbed child pages for scheduled appointments, the survey list and syncing, and
 * picks which tab is shown. The constructor builds all three pages from the injected services and
 * opens on the survey list tab. Initialize can then move to another tab and, only for the sync
 * tab, passes its parameter on to the sync page, which also receives every view result. Each time
 * the page appears, it sends the user to sign-in if no interviewer is set. The back button opens
 * the exit dialog instead of leaving the page.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels.Root;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Maui.Views.Root
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootTabbedPage : TabbedPage, IExpectResult, IExtraInit
    {
        /// <summary>
        /// Holds the parameter from the last Initialize call; GetPageToDisplay reads it to choose
        /// the tab, and it is reset to null at the end of construction and whenever the page
        /// disappears.
        /// </summary>
        internal Nfield.Capi.Client.Core.Business.Models.TabbedPageParameter InitParameters;

        private readonly IDialogs _dialogs;
        private readonly IMainNavigationPage _navigationPage;
        private readonly ICurrentUser _currentUser;
        private readonly IUiUtilities _uiUtilities;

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
            // Every dependency is checked before the XAML is loaded and before any child page is
            // created, so the check happens before any UI exists.
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(mainNavigationPage, "mainNavigationPage");
            Ensure.ArgumentNotNull(getSurveysFunction, "getSurveysFunction");
            Ensure.ArgumentNotNull(getSurveyFunction, "getSurveyFunction");
            Ensure.ArgumentNotNull(commandFactory, "commandFactory");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
            Ensure.ArgumentNotNull(prepareInterviewingFunction, "prepareInterviewingFunction");
            Ensure.ArgumentNotNull(discardOngoingInterviewDataFunction, "discardOngoingInterviewDataFunction");
            Ensure.ArgumentNotNull(displayPdfDocumentFunction, "displayPdfDocumentFunction");
            Ensure.ArgumentNotNull(getAppointmentsFunction, "getAppointmentsFunction");
            Ensure.ArgumentNotNull(getLastFullSyncFunction, "getLastFullSyncFunction");
            Ensure.ArgumentNotNull(locationManager, "locationManager");
            Ensure.ArgumentNotNull(uiUtilities, "uiUtilities");
            Ensure.ArgumentNotNull(dialogs, "dialogs");
            Ensure.ArgumentNotNull(appCenterEventTraker, "appCenterEventTraker");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            InitializeComponent();

            var bindingContext = new RootTabbedViewModel();
            BindingContext = bindingContext;

            _dialogs = dialogs;
            _navigationPage = mainNavigationPage;
            _currentUser = currentUser;
            _uiUtilities = uiUtilities;

            // The three child pages share the same logger, settings manager, dialogs and
            // current-user instances passed to this page.
            RootScheduleListPage = new RootScheduleListPage(logger, commandFactory, getAppointmentsFunction,
                prepareInterviewingFunction, settingsManager, dialogs, _currentUser, getSurveyFunction,
                mainNavigationPage);
            RootSurveyListPage = new RootSurveyListPage(logger, _dialogs, commandFactory, getSurveysFunction,
                settingsManager, interviewWriter, prepareInterviewingFunction, discardOngoingInterviewDataFunction,
                displayPdfDocumentFunction, locationManager, _currentUser, appCenterEventTraker, uiUtilities);
            RootSyncPage = new RootSyncPage(logger, commandFactory, getLastFullSyncFunction,
                mainNavigationPage, dialogs, settingsManager, _currentUser, getSurveysFunction);

            // The order of these adds fixes each tab's index, and it must match TabbedPages
            // (ScheduleList 0, SurveyList 1, Sync 2), because tabs are looked up by those values.
            Children.Add(RootScheduleListPage);
            Children.Add(RootSurveyListPage);
            Children.Add(RootSyncPage);
            InitParameters = null;

            // Opens on index 1, the survey list, until Initialize chooses another tab.
            CurrentPage = Children[(int)TabbedPages.SurveyList];
        }

        /// <summary>
        /// Results are routed only to the sync page; with ConfigureAwait(false), any code after
        /// this await may run off the UI thread.
        /// </summary>
        public async Task ProcessResultAsync(ViewResult viewResult)
        {
            await RootSyncPage.ProcessResult(viewResult).ConfigureAwait(false);
        }

        public void Initialize(object parameter)
        {
            // The dynamic GetType call fails on a null parameter before the supported-type check
            // is reached.
            Ensure.ParameterTypeIsSupported(((dynamic)parameter).GetType(), new[] { typeof(TabbedPageParameter) });
            InitParameters = parameter as TabbedPageParameter;
            CurrentPage = GetPageToDisplay();

            // Only the sync tab gets the parameter forwarded; for example, ChildrenTab 2 selects
            // the sync page and passes InitParameters to it, while 0 or 1 only switch tabs.
            if (CurrentPage == Children[(int)TabbedPages.Sync])
            {
                RootSyncPage.Initialize(InitParameters);
            }
        }

        /// <summary>
        /// The async void override lets the sign-in check run as the page appears;
        /// ConfigureAwait(true) keeps the continuation on the UI context.
        /// </summary>
        protected override async void OnAppearing()
        {
            await AppearingAsync().ConfigureAwait(true);
        }

        protected override bool OnBackButtonPressed() => BackButtonPressed();

        internal async Task AppearingAsync()
        {
            // A null or empty interviewer id is treated as no signed-in user.
            if (string.IsNullOrEmpty(_currentUser.InterviewerId))
            {
                await _navigationPage.NavigateTo(NavigationItemId.SignIn).ConfigureAwait(false);
            }
        }

        protected override void OnDisappearing()
        {
            InitParameters = null;
        }
        
        /// <summary>
        /// Any index outside 0 to Children.Count - 1 falls back to the survey list; with three
        /// children, ChildrenTab -1 or 5 gives index 1, and 0 gives the schedule list.
        /// </summary>
        private Page GetPageToDisplay()
        {
            if (InitParameters == null
                || InitParameters.ChildrenTab < 0
                || InitParameters.ChildrenTab >= Children.Count)
            {
                return Children[(int)TabbedPages.SurveyList];
            }
            return Children[InitParameters.ChildrenTab];
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the page stays and the exit dialog
        /// decides what happens next.
        /// </summary>
        internal bool BackButtonPressed()
        {
            _dialogs.ShowExit();
            return true;
        }


        /// <summary>
        /// The values are indexes into Children and depend on the order in which the constructor
        /// adds the pages.
        /// </summary>
        public enum TabbedPages
        {
            ScheduleList = 0,
            SurveyList = 1,
            Sync = 2
        }

    }
}
