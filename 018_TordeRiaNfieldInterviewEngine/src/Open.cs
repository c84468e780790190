using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// A free-form text area where open text answers are to be recorded
    /// Displayed as a single line text box below the question. 
    /// If multiline is specified by a visual rendering directive, renders two or more lines
    /// </summary>
    public class Open : CategoryLabelContentBase
    {
        /// <summary>
        /// Hint to direct visual display to set a certain visual style for paragraph context.
        /// Applicable only when CategoryLabel is set to Paragraph.
        /// Example: Hint "ParagraphNumberedList" could display labels in a visually similar way than the html ordered list element.
        /// </summary>
        public string DisplayHint { get; set; }

        /// <summary>
        /// The parameters that limit the possible range of answers to a question
        /// </summary>
        public IEnumerable<Constraint> Constraints { get; set; }

        /// <summary>
        /// The category label (question, scale point description, category point description...), can contain
        /// any mixture of text, images and various other constructs
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public IEnumerable<Label<BasicParagraphContent>> Labels { get; set; }

        /// <summary>
        /// The answer given by the respondent or interviewer in reply to a single category item
        /// </summary>
        public Answer Answer { get; set; }

        /// <summary>
        /// Instructions to the renderer on how to visually layout the paragraph context
        /// </summary>
        public string RenderingDirective { get; set; }

        /// <summary>
        /// Ordered key/value settings for the renderer, on top of RenderingDirective. CategoryList
        /// and Segment use the same shape, and this type does not reject duplicate keys.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public IEnumerable<KeyValuePair<string, string>> RenderingOptions { get; set; }
    }
}
