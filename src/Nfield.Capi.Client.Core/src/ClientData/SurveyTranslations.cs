/*
 * Serializable text of one named translation in a given language for a survey.
 */
using System;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class SurveyTranslations
    {
        public string SurveyId { get; set; }
        public string LanguageName { get; set; }
        public string TranslationName { get; set; }
        public string TranslationText { get; set; }
    }
}
