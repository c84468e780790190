/*
 * Contract for a survey's settings: listing them, fetching one by name, reading the survey type,
 * storing a batch, and deleting either the given settings or all of a survey's settings.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISurveySettingsRepository
    {
        IEnumerable<SurveySetting> GetSurveySettings(string surveyId);

        SurveySetting GetSurveySetting(string surveyId, string settingName);

        /// <summary>
        /// SurveyType comes from TordeRia.Nfield.
        /// </summary>
        SurveyType GetSurveyType(string surveyId);

        void DeleteSettings(IEnumerable<SurveySetting> settings);

        void DeleteSettingsForSurvey(string surveyId);

        void StoreData(IEnumerable<SurveySetting> settings);
    }
}
