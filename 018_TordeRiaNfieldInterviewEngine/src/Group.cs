using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// A rendering group contains a collection of paragraphs that provides instructions to the renderer
    /// </summary>
    public class Group
    {
        /// <summary>
        /// Hint to direct visual display to set a certain visual style for this rendering group
        /// Example: Hint "Sidebar" could display the whole group inside a sidebar box if visual style for group is defined to be sidebar color and background
        /// </summary>
        public string DisplayHint { get; set; }

        /// <summary>
        /// The rendering group constraints
        /// </summary>
        public IEnumerable<Constraint> Constraints { get; set; }

        /// <summary>
        /// The paragraphs that is part of this rendering group
        /// </summary>
        public IEnumerable<Paragraph> Paragraphs { get; set; }
    }
}
