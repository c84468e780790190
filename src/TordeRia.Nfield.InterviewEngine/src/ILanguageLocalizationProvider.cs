
/*
 * Localizes button and error message definitions per language and link type; ISurvey inherits
 * this.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public interface ILanguageLocalizationProvider
    {
        Button GetLocalizedButton(ButtonDefinition button, string language, SurveyLinkType linkType);

        ErrorMessage GetLocalizedErrorMessage(ErrorMessageDefinition errorMessage, string language, SurveyLinkType linkType);
    }
}
