/*
 * Reads, stores and deletes SurveySettingModel entries per survey, and resolves the SurveyType.
 * One GetSurveySettings overload takes an IDbConnection the caller already holds. DeleteSettings
 * removes only the given settings, while DeleteSettingsForSurvey removes all of them.
 */
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using System.Collections.Generic;
using System.Data;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISurveySettingsRepository
    {
        IEnumerable<SurveySettingModel> GetSurveySettings(string surveyId);

        IEnumerable<SurveySettingModel> GetSurveySettings(IDbConnection connection, string surveyId);

        SurveySettingModel GetSurveySetting(string surveyId, string settingName);

        SurveyType GetSurveyType(string surveyId);

        void DeleteSettings(string surveyId, IEnumerable<SurveySettingModel> settings);

        void DeleteSettingsForSurvey(string surveyId);

        void StoreData(string surveyId, IEnumerable<SurveySettingModel> settings);
    }
}
