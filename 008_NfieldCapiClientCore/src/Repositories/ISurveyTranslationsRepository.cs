/*
 * Contract for storing, reading per survey and deleting SurveyTranslations; store and delete take
 * whole collections.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISurveyTranslationsRepository
    {
        void DeleteTranslations(IEnumerable<SurveyTranslations> translations);

        void StoreData(IEnumerable<SurveyTranslations> translations);

        IEnumerable<SurveyTranslations> GetSurveyTranslations(string surveyId);
    }
}
