/*
 * Works out where the app goes once an interview ends, and sends it there after a short pause.
 * Candidate pages are pushed on a stack in reverse visiting order: the end page first, then the
 * location validation page when data was saved, then the appointment page. A builder returns null
 * when its page is not needed. FoldNavigationStack skips the nulls and chains the remaining pages,
 * so the first page shown carries the next page's URL and parameters under NextPage and
 * NextPageParameters. Each Page holds the delegate that navigates to it, and that delegate also
 * updates the state manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.Repositories;

using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("NavigateFromInterview")]
    internal sealed class NavigateFromInterviewCmdlet : CmdletBase<NavigateFromInterviewParameters>
    {
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly ISurveyParaDataRepository _paraDataRepository;
        private readonly INavigationProvider _navigationProvider;
        private readonly IStateManager _stateManager;
        private readonly ICmdletInvoker _cmdletInvoker;

        /// <summary>
        /// Pause in milliseconds before navigating. It is a mutable internal field, so code in the
        /// same assembly can change it, for example to 0.
        /// </summary>
        internal int _delayToRedirection = 1500;

        public NavigateFromInterviewCmdlet(
            ISurveySettingsRepository surveySettingsRepository,
            ISurveyParaDataRepository paraDataRepository,
            INavigationProvider navigationProvider,
            IStateManager stateManager,
            ICmdletInvoker cmdletInvoker)
        {
            Ensure.ArgumentNotNull(surveySettingsRepository, nameof(surveySettingsRepository));
            Ensure.ArgumentNotNull(paraDataRepository, nameof(paraDataRepository));
            Ensure.ArgumentNotNull(navigationProvider, nameof(navigationProvider));
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));

            _surveySettingsRepository = surveySettingsRepository;
            _paraDataRepository = paraDataRepository;
            _navigationProvider = navigationProvider;
            _stateManager = stateManager;
            _cmdletInvoker = cmdletInvoker;
        }

        /// <summary>
        /// Runs as async void: the caller gets control back at the await, does not wait for the
        /// navigation, and cannot catch an exception thrown after the await.
        /// </summary>
        protected override async void Execute(NavigateFromInterviewParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            // The page pushed last is shown first. The end page at the bottom is never null, which
            // is what ends the fold.
            var pageNavigationStack = new Stack<Page>();

            //init last page
            pageNavigationStack.Push(GetEndPage(parameters.SurveyId, parameters.SamplingPointId, parameters.AddressId, parameters.DataSaved));

            // Only a saved interview can lead to location validation; otherwise no location entry
            // is pushed at all.
            if (parameters.DataSaved)
            {
                //there could be redirection to enter location after endinterview Exp/CC
                pageNavigationStack.Push(GetLocationPage(parameters.SurveyId, parameters.InterviewId));
            }

            //there could be redirection to appointment after interview if appointment time is required
            pageNavigationStack.Push(GetAppointmentPage(parameters.SurveyId, parameters.SamplingPointId, parameters.AddressId,
                parameters.IsSuspended, parameters.DataSaved));

            // Example: with an address, suspended, saved and validation needed, this yields the
            // appointment page with NextPage = location page, whose parameters in turn hold
            // NextPage = sampling point page.
            var foldedPage = FoldNavigationStack(pageNavigationStack);

            // ConfigureAwait(true) resumes on the captured context, so Navigate runs on the same
            // context that Execute started on.
            await Task.Delay(_delayToRedirection).ConfigureAwait(true); //delay for possible error in case invalid restriction was set

            foldedPage.Navigate(parameters.SurveyId);
        }

        /// <summary>
        /// Returns null (no appointment step) unless an address is given and the interview was
        /// either not saved or was suspended; for example, address set, saved and not suspended
        /// gives null.
        /// </summary>
        private Page GetAppointmentPage(string surveyId, string samplingPointId, string addressId,
            bool suspended, bool dataSaved)
        {
            if (string.IsNullOrEmpty(addressId))
            {
                //no appointmentDate is needed, since this is not from diary sampling, only from euro survey
                return null;
            }

            if (dataSaved && !suspended)
            {
                return null;
            }

            // The appointment page parameters always carry DataSaved true and no GoToAddressList
            // flag, whatever the dataSaved argument is.
            var pageParams = GetJalmeTecPageParameters(surveyId, samplingPointId, addressId, false, true);
            return new Page(ScreensUrls.AppointmentDatePage, pageParams, NavigateDefault);
        }

        /// <summary>
        /// Never returns null, so it can sit at the bottom of the stack. With an address it targets
        /// the sampling point page and asks for the address list. Without one, it targets the
        /// sampling point page when a sampling point id is given, else the survey page.
        /// </summary>
        private Page GetEndPage(string surveyId, string samplingPointId, string addressId, bool dataSaved)
        {
            string endPageUrl;
            JObject endPageParams;
            if (!string.IsNullOrEmpty(addressId))
            {
                endPageParams = GetJalmeTecPageParameters(surveyId, samplingPointId, addressId, true, dataSaved);
                endPageUrl = ScreensUrls.SamplingPointPage; //always redirect to sampling point page
            }
            else
            {
                endPageParams = GetDefaultPageParameters(surveyId, samplingPointId, dataSaved);
                endPageUrl = string.IsNullOrEmpty(samplingPointId)
                    ? ScreensUrls.SurveyPage
                    : ScreensUrls.SamplingPointPage;
            }

            return new Page(endPageUrl, endPageParams, NavigateDefault);
        }

        /// <summary>
        /// Null when GetLocationPageParameters decides no validation screen is needed. This page
        /// navigates through NavigateLocation instead of NavigateDefault.
        /// </summary>
        private Page GetLocationPage(string surveyId, string interviewId)
        {
            var pageParams = GetLocationPageParameters(surveyId, interviewId);
            if (pageParams == null)
            {
                return null;
            }

            return new Page(ScreensUrls.LocationValidationPage, pageParams, NavigateLocation);
        }

        /// <summary>
        /// Navigates with the survey id, then returns the state manager to its default state.
        /// </summary>
        private void NavigateDefault(Page pageInfo, string surveyId)
        {
            _navigationProvider.GoToUrl(pageInfo.Url, pageInfo.Parameters, surveyId);
            _stateManager.OnDefault();
        }

        /// <summary>
        /// Marks the state manager as transitioning before moving and, unlike NavigateDefault,
        /// passes no survey id to GoToUrl.
        /// </summary>
        private void NavigateLocation(Page pageInfo, string surveyId)
        {
            _stateManager.OnTransitioning();
            _navigationProvider.GoToUrl(pageInfo.Url, pageInfo.Parameters);
        }

        /// <summary>
        /// Recursive: pops down to the first non-null page, folds what is left into one page, and
        /// stores that page's URL and parameters on the current one. The result keeps the current
        /// page's URL and navigate delegate.
        /// </summary>
        private static Page FoldNavigationStack(Stack<Page> pageNavigationStack)
        {
            Page endPage = null;
            // Null entries stand for skipped steps. The loop ends because the end page at the
            // bottom is non-null.
            while (endPage == null)
            {
                endPage = pageNavigationStack.Pop(); //allway take last page
            }

            // Once the end page has been popped the stack is empty, and the chain stops here.
            if (pageNavigationStack.Count == 0)
            {
                return endPage;
            }

            var poppedPage = FoldNavigationStack(pageNavigationStack);
            // This is the same JObject the page already holds, so the NextPage keys are written
            // into it in place before WithParams wraps it.
            var endPageParams = endPage.Parameters;
            endPageParams["NextPage"] = poppedPage.Url;
            endPageParams["NextPageParameters"] = poppedPage.Parameters;
            return endPage.WithParams(endPageParams);
        }

        /// <summary>
        /// Default parameters plus AddressId. GoToAddressList is added only when requested and is
        /// never written as false.
        /// </summary>
        private static JObject GetJalmeTecPageParameters(string surveyId, string samplingPointId, string addressId,
            bool goToAddressList, bool dataSaved)
        {
            var pageParams = GetDefaultPageParameters(surveyId, samplingPointId, dataSaved);
            pageParams["AddressId"] = addressId;

            if (goToAddressList)
            {
                pageParams["GoToAddressList"] = true;
            }
            return pageParams;
        }

        /// <summary>
        /// Returns null when no validation screen is needed. Otherwise it returns the location page
        /// parameters, holding the stored interview location and the survey's accuracy and wait
        /// time settings.
        /// </summary>
        private JObject GetLocationPageParameters(string surveyId, string interviewId)
        {
            // Reads the LocationInfo para data stored for this interview. SingleOrDefault gives
            // null when there is none and throws when there are several.
            var locationData = _paraDataRepository.GetParaData(surveyId, interviewId)
                .SingleOrDefault(p => p.ParaDataType == "LocationInfo");

            var interviewLocation = locationData != null ? locationData.Value : null;

            var surveySettings = _surveySettingsRepository.GetSurveySettings(surveyId).ToList();

            var requiresLocationValidation = surveySettings.GetSettingValue<bool>(
                TordeRia.Nfield.SurveySettingDefinition.SurveyLocationValidation);
            var locationAccuracy = surveySettings.GetSettingValue<int>(
                TordeRia.Nfield.SurveySettingDefinition.SurveyLocationAccuracy);
            var locationWaitTime = surveySettings.GetSettingValue<int>(
                TordeRia.Nfield.SurveySettingDefinition.SurveyLocationWaitTime);

            //we can just get it from interview in service, but i will leave this part 
            //since we will probably use in more screens
            var show = _cmdletInvoker.ShowLocationValidationScreen(
                requiresLocationValidation,
                locationAccuracy,
                (JObject)interviewLocation);

            // The decision comes from the invoker's ShowLocationValidationScreen call, which
            // receives the validation flag, the required accuracy and the stored location.
            if (!show)
            {
                return null;
            }

            // IsRootPage true is set only here; the default and address parameters do not carry
            // it.
            var locationPageParams = new JObject
            {
                {"SurveyId", surveyId},
                {"IsRootPage", true},
                {"InterviewId", interviewId},
                {"LocationAccuracy", locationAccuracy},
                {"LocationWaitTime", locationWaitTime},
                {"InterviewLocation", interviewLocation}
            };

            return locationPageParams;
        }

        /// <summary>
        /// Base parameters shared by the end and appointment pages. RedirectFromEndInterview is
        /// always true.
        /// </summary>
        private static JObject GetDefaultPageParameters(string surveyId, string samplingPointId, bool dataSaved)
        {
            var redirectionParams = new JObject
            {
                {"SurveyId", surveyId},
                {"SamplingPointId", samplingPointId},
                {"RedirectFromEndInterview", true},
                {"DataSaved", dataSaved}
            };
            return redirectionParams;
        }

        /// <summary>
        /// A navigation target: URL, parameters and the delegate that opens it. The fold can
        /// therefore replace parameters while keeping the way the page is opened.
        /// </summary>
        private class Page
        {
            private readonly Action<Page, string> _navigate;

            public Page(string url, JObject parameters, Action<Page, string> navigate)
            {
                Url = url;
                Parameters = parameters;
                _navigate = navigate;
            }

            public string Url { get; private set; }
            public JObject Parameters { get; private set; }

            public void Navigate(string surveyId)
            {
                _navigate(this, surveyId);
            }

            /// <summary>
            /// Builds a new Page with the same URL and delegate; the original Page object is not
            /// changed.
            /// </summary>
            public Page WithParams(JObject newParams)
            {
                return new Page(Url, newParams, _navigate);
            }
        }
    }
}
