/*
 * Declares the mapping from button and error message definitions to their localized Button and
 * ErrorMessage forms.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface ILocalizationProvider
    {
        Button GetLocalizedButton(ButtonDefinition button);
        ErrorMessage GetLocalizedErrorMessage(ErrorMessageDefinition errorMessage);
    }
}
