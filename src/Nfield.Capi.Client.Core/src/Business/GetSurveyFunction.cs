using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Looks one survey up by id; the screens read its settings (e.g. whether the quota page is
    /// hidden).
    /// </summary>
    [Binding(typeof(IGetSurveyFunction), Behavior = BindingBehavior.Transient)]
    public class GetSurveyFunction : IGetSurveyFunction
    {
        private readonly ISurveysRepository _surveysRepository;

        public GetSurveyFunction(ISurveysRepository surveysRepository)
        {
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            _surveysRepository = surveysRepository;
        }

        /// <summary>
        /// Returns null when the survey is not stored.
        /// </summary>
        public SurveyItem Execute(string surveyId)
        {
            var survey = _surveysRepository.FindSurvey(surveyId);
            return survey == null ? null : new SurveyItem(survey);
        }
    }
}
