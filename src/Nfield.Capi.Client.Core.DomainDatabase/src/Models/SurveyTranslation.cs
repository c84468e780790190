/*
 * Entity for one named translation text of a survey in a given language.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    public class SurveyTranslation
    {
        public string SurveyId { get; set; }
        public string LanguageName { get; set; }
        public string TranslationName { get; set; }
        public string TranslationText { get; set; }
    }
}
