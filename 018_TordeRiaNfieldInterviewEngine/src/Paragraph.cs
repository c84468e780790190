using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// The content of a rendering group can be structured into individual paragraphs (a paragraph context) 
    /// Each paragraph contains its own collection of paragraph content
    /// Example: a collection of background information undergoes such structuring and is displayed as a collection of paragraphs
    /// each with its own styling and rendering directives
    /// </summary>
    public class Paragraph
    {
        /// <summary>
        /// Hint to direct visual display to set a certain visual style for paragraph context.
        /// Example: Hint "ParagraphNumberedList" could display labels in a visually similar way than the html ordered list element.
        /// </summary>
        public string DisplayHint { get; set; }

        /// <summary>
        /// Identifies a paragraph context. 
        /// </summary>
        public string ParagraphId { get; set; }

        /// <summary>
        /// The content of the paragraph.
        /// </summary>
        public IEnumerable<ParagraphContentBase> Contents { get; set; }
    }
}
