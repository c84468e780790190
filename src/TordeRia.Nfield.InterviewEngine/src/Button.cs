using JetBrains.Annotations;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Defines a button element.
    /// Buttons is also defined in the questionaire's screen element.
    /// </summary>
    [PublicAPI]
    public class Button
    {
        /// <summary>Name of the button. </summary>
        public string Name { get; set; }

        /// <summary>
        /// Text to display by the button
        /// </summary>
        public string Text { get; set; }
    }
}
