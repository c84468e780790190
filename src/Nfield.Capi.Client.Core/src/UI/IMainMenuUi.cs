namespace Nfield.Capi.Client.Core.UI
{
    /// <summary>
    /// Provides functionality for the main menu page
    /// </summary>
    public interface IMainMenuUi
    {
        /// <summary>
        ///  Signs out from the app
        /// </summary>
        void OnSignOutPressed();

        /// <summary>
        /// Goes to settings ui
        /// </summary>
        void OnSettingsPressed();

        /// <summary>
        /// Localizes the text of a button
        /// </summary>
        /// <param name="buttonKey">Localization key of the button text</param>
        /// <returns>Localized text</returns>
        string LocalizeButtonText(string buttonKey);

        /// <summary>
        /// Whether or not this application is ready to be continued or be ready to do synchronization
        /// </summary>
        bool CanExecute { get; }
    }
}
