namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Implementors support providing localized collections of buttons and error messages (indexed by ID)
    /// Used for rendering buttons onto the screen and for validation error messages
    /// </summary>
    public interface ILanguageLocalizationProvider
    {
        /// <summary>
        /// Gets a button definition localized for a specified language.
        /// </summary>
        /// <param name="button">The button definition.</param>
        /// <param name="language">The ISO639 2-letter code for the language, e.g. en, nl, de, fr</param>
        /// <returns>
        /// The localized button definition.
        /// </returns>
        Button GetLocalizedButton(ButtonDefinition button, string language);

        /// <summary>
        /// Gets an error message localized for a specified language.
        /// </summary>
        /// <param name="errorMessage">The error message definition.</param>
        /// <param name="language">The ISO639 2-letter code for the language, e.g. en, nl, de, fr</param>
        /// <returns>
        /// The localized error message.
        /// </returns>
        ErrorMessage GetLocalizedErrorMessage(ErrorMessageDefinition errorMessage, string language);
    }
}
