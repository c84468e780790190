/*
 * Picks where the client goes after an interview ends and sends it there. Execute builds up to
 * three candidate pages: an appointment page, a location validation page and an end page. The
 * first two can come back null and are then skipped; the end page is never null.
 * FoldNavigationStack drops the null entries and nests each later page into the one before it as
 * NextPage and NextPageParameters. Only the first page is navigated to, and the rest travel inside
 * its parameters. Each Page carries its own navigate delegate, which decides the survey id given
 * to the navigation provider and the state manager transition that follows.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Providers;
    using Nfield.Capi.Client.Core.Repositories;
    using Ensure = TordeRia.Ensure;

    [CmdletDefinition(CmdletTokens.NavigateFromInterview)]
    internal sealed class NavigateFromInterviewCmdlet : CmdletBase<NavigateFromInterviewParameters>
    {
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly ISurveyParaDataRepository _paraDataRepository;
        private readonly INavigationProvider _navigationProvider;
        private readonly IStateManager _stateManager;
        private readonly ICmdletInvoker _cmdletInvoker;

        public NavigateFromInterviewCmdlet(
            ISurveySettingsRepository surveySettingsRepository,
            ISurveyParaDataRepository paraDataRepository,
            INavigationProvider navigationProvider,
            IStateManager stateManager,
            ICmdletInvoker cmdletInvoker)
        {
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
            Ensure.ArgumentNotNull(paraDataRepository, "paraDataRepository");
            Ensure.ArgumentNotNull(navigationProvider, "navigationProvider");
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");

            _surveySettingsRepository = surveySettingsRepository;
            _paraDataRepository = paraDataRepository;
            _navigationProvider = navigationProvider;
            _stateManager = stateManager;
            _cmdletInvoker = cmdletInvoker;
        }

        protected override void Execute(NavigateFromInterviewParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            // Pages are pushed in reverse display order, so the appointment page is popped first
            // and the non-null end page sits at the bottom. Example: a saved, unsuspended
            // interview with an address where location validation is due has a null appointment
            // page. The location page is then navigated to, carrying the end page as its NextPage.
            var pageNavigationStack = new Stack<Page>();
            pageNavigationStack.Push(this.GetEndPage(parameters.SurveyId, parameters.SamplingPointId, parameters.AddressId, parameters.DataSaved));
            pageNavigationStack.Push(this.GetLocationPage(parameters.SurveyId, parameters.InterviewId));
            pageNavigationStack.Push(this.GetAppointmentPage(parameters.SurveyId, parameters.SamplingPointId, parameters.AddressId, parameters.IsSuspended, parameters.DataSaved));
            var firstPageNotNull = FoldNavigationStack(pageNavigationStack);
            firstPageNotNull.Navigate(parameters.SurveyId);
        }

        /// <summary>
        /// Returns null, so the fold skips it, when there is no address or when the data was saved
        /// and the interview is not suspended. Only a null addressId counts as no address here; an
        /// empty string still yields a page, while GetEndPage treats empty like null. Example:
        /// addressId "A1", suspended true and dataSaved true gives an appointment page.
        /// </summary>
        private Page GetAppointmentPage(string surveyId, string samplingPointId, string addressId, bool suspended, bool dataSaved)
        {
            if (addressId == null)
            {
                // Not Euro Barometer probably intro so no appointment system should be used
                return null;
            }

            if (dataSaved && (!suspended))
            {
                // Appointment system should be used, but data is saved and not suspended, so no appointment to be made
                return null;
            }

            // DataSaved is passed as true whatever the caller's value, and GoToAddressList is left
            // out.
            var parameters = GetEuroBarometerPageParameters(surveyId, samplingPointId, addressId, false, true);
            return new Page(ScreensUrls.AppointmentDatePage, parameters, this.NavigateDefault);
        }

        /// <summary>
        /// Never returns null, which the fold relies on. With an address it targets the sampling
        /// point page with GoToAddressList set. Without one it targets the survey page when
        /// samplingPointId is null or empty, and the sampling point page otherwise.
        /// </summary>
        private Page GetEndPage(string surveyId, string samplingPointId, string addressId, bool dataSaved)
        {
            string url;
            JObject parameters;
            if (!string.IsNullOrEmpty(addressId))
            {
                parameters = GetEuroBarometerPageParameters(surveyId, samplingPointId, addressId, true, dataSaved);
                url = ScreensUrls.SamplingPointPage;
            }
            else
            {
                parameters = GetDefaultPageParameters(surveyId, samplingPointId, dataSaved);
                url = string.IsNullOrEmpty(samplingPointId)
                          ? ScreensUrls.SurveyPage
                          : ScreensUrls.SamplingPointPage;
            }

            return new Page(url, parameters, this.NavigateDefault);
        }

        private Page GetLocationPage(string surveyId, string interviewId)
        {
            var parameters = this.GetLocationPageParameters(surveyId, interviewId);
            // Null parameters mean validation is not needed, so the page is skipped. A built page
            // moves through NavigateLocation instead of NavigateDefault.
            if (parameters != null)
            {
                return new Page(ScreensUrls.LocationValidationPage, parameters, this.NavigateLocation);
            }

            return null;
        }

        private void NavigateDefault(Page pageInfo, string surveyId)
        {
            _navigationProvider.GoToUrl(pageInfo.Url, pageInfo.Parameters, surveyId, false);
            _stateManager.OnDefault();
        }

        /// <summary>
        /// Unlike NavigateDefault, gives the navigation provider no survey id and moves the state
        /// manager to transitioning.
        /// </summary>
        private void NavigateLocation(Page pageInfo, string surveyId)
        {
            _navigationProvider.GoToUrl(pageInfo.Url, pageInfo.Parameters, null, false);
            _stateManager.OnTransitioning();
        }

        /// <summary>
        /// Pops null entries until it reaches a page, then folds the rest recursively and writes
        /// that result's Url and Parameters into this page's JObject in place. WithParams then
        /// wraps that JObject. Pop would throw on a stack holding no page, which the end page at
        /// the bottom rules out. Example: [appointment, null, end] yields the appointment page with
        /// NextPage set to the end page's URL.
        /// </summary>
        private static Page FoldNavigationStack(Stack<Page> pageNavigationStack)
        {
            Page first = null;
            while (first == null)
            {
                first = pageNavigationStack.Pop();
            }

            if (pageNavigationStack.Count == 0)
            {
                return first;
            }
            
            var nextPage = FoldNavigationStack(pageNavigationStack);
            var parameters = first.Parameters;
            parameters["NextPage"] = nextPage.Url;
            parameters["NextPageParameters"] = nextPage.Parameters;
            return first.WithParams(parameters);
        }

        /// <summary>
        /// Adds AddressId to the default set; GoToAddressList is added only when requested, so
        /// otherwise the key is absent rather than false.
        /// </summary>
        private static JObject GetEuroBarometerPageParameters(string surveyId, string samplingPointId, string addressId, bool goToAddressList, bool dataSaved)
        {
            var data = GetDefaultPageParameters(surveyId, samplingPointId, dataSaved);
            data["AddressId"] = addressId;
            if (goToAddressList)
            {
                data["GoToAddressList"] = true;
            }

            return data;
        }

        /// <summary>
        /// Pairs a target URL and its JSON parameters with the delegate that performs the move;
        /// WithParams keeps the URL and delegate and swaps only the parameters.
        /// </summary>
        private class Page
        {
            private readonly Action<Page, string> _navigate;

            public Page(string url, JObject parameters, Action<Page, string> navigate)
            {
                this.Url = url;
                this.Parameters = parameters;
                _navigate = navigate;
            }

            public string Url { get; private set; }

            public JObject Parameters { get; private set; }

            public void Navigate(string surveyId)
            {
                _navigate(this, surveyId);
            }

            public Page WithParams(JObject newParams)
            {
                return new Page(this.Url, newParams, _navigate);
            }
        }

        /// <summary>
        /// Reads the LocationInfo para data that StoreLocationCmdlet stores (SingleOrDefault throws
        /// if several entries have that type) and the survey's location settings. It then asks the
        /// ShowLocationValidationScreen cmdlet whether validation is needed. Returns null when it
        /// is not, otherwise a root-page parameter set.
        /// </summary>
        private JObject GetLocationPageParameters(string surveyId, string interviewId)
        {
            var locationParaData = _paraDataRepository.GetParaData(surveyId, interviewId)
                                                      .SingleOrDefault(p => p.ParaDataType == "LocationInfo");
            var locationData = locationParaData != null ? locationParaData.Value : null;

            var surveySettings = _surveySettingsRepository.GetSurveySettings(surveyId).ToList();
            var locationValidationEnabled = surveySettings.GetSettingValue<bool>(TordeRia.Nfield.SurveySettingDefinition.SurveyLocationValidation);
            var locationAccuracy = surveySettings.GetSettingValue<int>(TordeRia.Nfield.SurveySettingDefinition.SurveyLocationAccuracy);
            var locationWaitTime = surveySettings.GetSettingValue<int>(TordeRia.Nfield.SurveySettingDefinition.SurveyLocationWaitTime);

            var showLocationValidation = _cmdletInvoker.ShowLocationValidationScreen(locationValidationEnabled, locationAccuracy, (JObject)locationData);
            if (!showLocationValidation)
            {
                return null;
            }

            return new JObject
            {
                { "SurveyId", surveyId },
                { "IsRootPage", true },
                { "InterviewId", interviewId },
                { "LocationAccuracy", locationAccuracy },
                { "LocationWaitTime", locationWaitTime },
                { "InterviewLocation", locationData }
            };
        }

        /// <summary>
        /// Every page built here starts from this set, with RedirectFromEndInterview always true.
        /// </summary>
        private static JObject GetDefaultPageParameters(string surveyId, string samplingPointId, bool dataSaved)
        {
            return new JObject
            {
                { "SurveyId", surveyId },
                { "SamplingPointId", samplingPointId },
                { "RedirectFromEndInterview", true },
                { "DataSaved", dataSaved }
            };
        }
    }
}
