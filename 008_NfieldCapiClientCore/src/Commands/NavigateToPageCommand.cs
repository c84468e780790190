/*
 * Passes a page-navigation request to the navigation provider, handing over the target page, its
 * JSON parameters, the survey id and the root-page flag taken from the command parameter.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Providers;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("NavigateToPage")]
    public class NavigateToPageCommand : CommandBase<NavigateToPageCommandParameter>
    {
        private readonly INavigationProvider _navigationProvider;

        public NavigateToPageCommand(INavigationProvider navigationProvider)
        {
            Ensure.ArgumentNotNull(navigationProvider, "navigationProvider");
            _navigationProvider = navigationProvider;
        }

        protected override void Execute(NavigateToPageCommandParameter parameter, System.Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            var page = parameter.Page;
            var surveyId = parameter.SurveyId;
            var jsonParams = parameter.Parameters;
            bool rootPage = parameter.IsRootPage;

            // The provider takes the JSON parameters before the survey id, which differs from the
            // order in which the parameter's properties are read above.
            _navigationProvider.GoToUrl(page, jsonParams, surveyId, rootPage);
        }
    }
}
