/*
 * Moves the app between screens by building a screen URI and handing it to the navigation plugin
 * on the UI thread. The overload that takes page parameters stores them on the UI provider, then
 * calls the plain overload. The plain overload looks up the survey's type when a survey id is
 * given, so the URL can be built per survey type. InternalGoToUrl picks the soft-keyboard mode and
 * navigates. The UI provider and surveys repository are resolved once in the constructor, while
 * the plugin is resolved on each navigation.
 */
namespace Nfield.Capi.Client.Core
{
    using System.Diagnostics.CodeAnalysis;
    using global::Android.App;
    using global::Android.Views;
    using TordeRia.DependencyInjection;
    using Plugins;
    using global::Android.Content;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Extensions;
    using Providers;
    using Repositories;
    using TordeRia;

    public class NavigationProvider : INavigationProvider
    {
        private readonly Activity _activity;
        private readonly IDependencyResolver _dependencyResolver;
        private readonly IUIProvider _uiProvider;
        private readonly ISurveysRepository _surveysRepository;
        
        public NavigationProvider(
            Activity activity,
            IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(activity, "activity");
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            this._activity = activity;
            this._dependencyResolver = dependencyResolver;

            _uiProvider = dependencyResolver.Resolve<IUIProvider>();
            _surveysRepository = dependencyResolver.Resolve<ISurveysRepository>();
        }

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "For now we only support languages that support default parameters")]
        public void GoToUrl(string location, Newtonsoft.Json.Linq.JObject pageParameters, string surveyId = null)
        {
            // The parameters are stored before navigation is queued, so the target page can read
            // them from the UI provider.
            this._uiProvider.CurrentPageParameters = pageParameters;
            this.GoToUrl(location, surveyId);
        }

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "For now we only support languages that support default parameters")]
        public void GoToUrl(string location, string surveyId = null)
        {
            string surveyType = null;
            // A null or empty survey id leaves surveyType null; the survey lookup runs on the
            // caller's thread, before the work moves to the UI thread.
            if (!string.IsNullOrEmpty(surveyId))
            {
                surveyType = _surveysRepository.FindSurvey(surveyId).SurveyType().ToString();
            }

            this._activity.RunOnUiThread(() => this.InternalGoToUrl(location, surveyType));
        }

        private void InternalGoToUrl(string url, string surveyType)
        {
            var uri = ScreensUrls.BuildUrl(url, surveyType);

            // Interview screens resize the window when the keyboard opens, while other screens pan
            // instead.
            this._activity.Window.SetSoftInputMode(ScreensUrls.IsInterviewUrl(uri) ? SoftInput.AdjustResize : SoftInput.AdjustPan);

            // Resolved on each navigation rather than held from the constructor.
            var plugin = this._dependencyResolver.Resolve<INavigationPlugin>();
            plugin.NavigateTo(uri);            
        }
    }
}
