namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Button that can be displayed in conjunction with a screen, example
    /// "Back", "Ok", "Clear" and so on
    /// </summary>
    public class Button
    {
        /// <summary>
        /// The name of the button (used to identify the button in the software)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The text to show on the button when it's displayed
        /// </summary>
        public string Text { get; set; }
    }
}
