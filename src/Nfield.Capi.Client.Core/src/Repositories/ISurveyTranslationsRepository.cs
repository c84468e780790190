/*
 * Stores, lists and deletes a survey's translations. Deletion takes the specific
 * SurveyTranslationModel items to remove rather than clearing all of them.
 */
using System.Collections.Generic;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISurveyTranslationsRepository
    {
        void DeleteTranslations(string surveyId, IEnumerable<SurveyTranslationModel> translations);

        void StoreData(string surveyId, IEnumerable<SurveyTranslationModel> translations);

        IEnumerable<SurveyTranslationModel> GetSurveyTranslations(string surveyId);
    }
} 
