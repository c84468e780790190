/*
 * Finds, stores, updates and deletes surveys. FindSurveysForDomain takes no domain id, and the
 * status has its own update method.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISurveysRepository
    {
        Survey FindSurvey(string surveyId);

        IEnumerable<Survey> FindSurveysForDomain();

        void UpdateSurvey(Survey survey);

        void UpdateSurveyStatus(Survey survey);

        void StoreSurvey(Survey survey);

        void DeleteSurvey(string surveyId);
    }
}
