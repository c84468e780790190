/*
 * Turns button and error-message definitions into their localized forms.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface ILocalizationProvider
    {
        Button GetLocalizedButton(ButtonDefinition button);
        ErrorMessage GetLocalizedErrorMessage(ErrorMessageDefinition errorMessage);
    }
}
