/*
 * Moves the UI to a screen. It builds the final URL from a location, the type of an optional
 * survey and a root-page flag, then sets the soft input mode to resize on interview screens and to
 * pan elsewhere. It hands the URL to the navigation plugin on the UI thread. Overloads that take
 * page parameters store them in the context provider first, on the caller's thread, before the
 * navigation is queued.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia.DependencyInjection;
using Newtonsoft.Json.Linq;
using TordeRia;
using System.Diagnostics.CodeAnalysis;


namespace Nfield.Capi.Client.Core.Providers
{
    [Binding(typeof(INavigationProvider))]
    public class NavigationProvider : INavigationProvider
    {
        private readonly IDependencyResolver _dependencyResolver;
        private readonly IContextProvider _contextProvider;
        private readonly IRunOnUiThread _runOnUiThread;
        private readonly ISurveysRepository _surveysRepository;
        private readonly ISoftInputModeProvider _softInputModeProvider;

        /// <summary>
        /// The context, soft input and UI thread helpers are resolved once here, while the
        /// navigation plugin is resolved anew on every navigation.
        /// </summary>
        public NavigationProvider(IDependencyResolver dependencyResolver, 
            ISurveysRepository surveysRepository)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");

            _dependencyResolver = dependencyResolver;
            _surveysRepository = surveysRepository;

            _contextProvider = dependencyResolver.Resolve<IContextProvider>();
            _softInputModeProvider = dependencyResolver.Resolve<ISoftInputModeProvider>();
            _runOnUiThread = dependencyResolver.Resolve<IRunOnUiThread>();
        }

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "For now we only support languages that support default parameters")]
        public void GoToUrl(string location, JObject pageParameters, string surveyId = null, bool isRootPage = false)
        {
            // Stored even when pageParameters is null, so a null replaces the parameters left by
            // an earlier page.
            _contextProvider.CurrentPageParameters = pageParameters;
            GoToUrl(location, surveyId, isRootPage);
        }

        public void GoToUrl(string location, JObject pageParameters, string surveyId)
        {
            GoToUrl(location, pageParameters, surveyId, false);
        }

        public void GoToUrl(string location, JObject pageParameters)
        {
            GoToUrl(location, pageParameters, null, false);
        }

        public void GoToUrl(string location)
        {
            // With null and false this binds to the (string, string, bool) overload, so the stored
            // page parameters are left untouched.
            GoToUrl(location, null, false);
        }

        /// <summary>
        /// The address GoToUrl would navigate to, with the page parameters stored for the page.
        /// </summary>
        public string PrepareAndGetNewUrl(string location, JObject pageParameters, string surveyId, bool isRootPage)
        {
            _contextProvider.CurrentPageParameters = pageParameters;
            // Builds the same URL that navigation would, but on the caller's thread, with no soft
            // input change and no navigation.
            return ScreensUrls.BuildUrl(location, SurveyTypeOf(surveyId), isRootPage);
        }

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "For now we only support languages that support default parameters")]
        public void GoToUrl(string location, string surveyId = null, bool isRootPage = false)
        {
            // The survey lookup runs before the switch to the UI thread; the lambda captures only
            // the computed type and the arguments.
            var surveyType = SurveyTypeOf(surveyId);

            _runOnUiThread.RunOnUiThread(() =>
                                         InternalGoToUrl(location, surveyType, isRootPage));
        }

        private string SurveyTypeOf(string surveyId)
        {
            string surveyType = null;

            // A null or empty surveyId means no survey type, and BuildUrl gets null.
            if (!string.IsNullOrEmpty(surveyId))
            {
                var survey = _surveysRepository.FindSurvey(surveyId);
                surveyType = survey.SurveyType.ToString();
            }

            return surveyType;
        }

        private void InternalGoToUrl(string url, string surveyType, bool isRootPage)
        {
            var processedUrl = ScreensUrls.BuildUrl(url, surveyType, isRootPage);

            // Interview screens get resize mode and every other screen gets pan mode, set before
            // the plugin is told to navigate.
            if (ScreensUrls.IsInterviewUrl(processedUrl))
            {
                _softInputModeProvider.SetSoftInputModeToAdjustResize();
            }
            else
            {
                _softInputModeProvider.SetSoftInputModeToAdjustPan();
            }

            var navigationPlugin = _dependencyResolver.Resolve<INavigationPlugin>();
            navigationPlugin.NavigateTo(processedUrl);
        }
    }
}
