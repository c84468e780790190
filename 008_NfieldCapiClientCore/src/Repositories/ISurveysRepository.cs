/*
 * Contract for surveys: find one by id, list those returned by FindSurveysForDomain, store,
 * update, update status and delete. It also offers para data, translation and settings members
 * whose signatures match those of the dedicated translation and settings repositories.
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

        /// <summary>
        /// UpdateSurveyStatus is separate from UpdateSurvey, though both take the whole Survey.
        /// </summary>
        void UpdateSurveyStatus(Survey survey);

        void StoreSurvey(Survey survey);

        void DeleteSurvey(string surveyId);

        /// <summary>
        /// GetParaData takes a Survey object, whereas ISurveyParaDataRepository takes a survey id.
        /// </summary>
        IEnumerable<SurveyParaData> GetParaData(Survey survey, string interviewId);
        void DeleteTranslations(IEnumerable<SurveyTranslations> translations);
        void StoreTranslations(IEnumerable<SurveyTranslations> translations);

        IEnumerable<SurveyTranslations> GetSurveyTranslations(string surveyId);

        void DeleteSettings(IEnumerable<SurveySetting> settings);
        void StoreSettings(IEnumerable<SurveySetting> settings);

        IEnumerable<SurveySetting> GetSurveySettings(string surveyId);
    }
}
