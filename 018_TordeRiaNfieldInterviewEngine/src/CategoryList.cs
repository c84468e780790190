using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// List of answer categories to a given question (can be single or multiple choice), the layout of the
    /// categories is given by rendering directives (e.g. show as a series of check boxes, show as a table of radio
    /// buttons...)
    /// </summary>
    public class CategoryList : ParagraphContentBase
    {
        /// <summary>
        /// Hint to direct visual display to set a certain visual style for paragraph context.
        /// Applicable only when CategoryLabel is set to Paragraph.
        /// Example: Hint "ParagraphNumberedList" could display labels in a visually similar way than the html ordered list element.
        /// </summary>
        public string DisplayHint { get; set; }

        /// <summary>
        /// Category groups
        /// </summary>
        public IEnumerable<CategoryGroup> Groups { get; set; }

        /// <summary>
        /// The parameters that limit the possible range of answers to a question
        /// </summary>
        public IEnumerable<Constraint> Constraints { get; set; }

        /// <summary>
        /// Instructions to the renderer on how to visually layout the paragraph context
        /// </summary>
        public string RenderingDirective { get; set; }

        /// <summary>
        /// Extra renderer settings, added on top of RenderingDirective. They are key/value pairs
        /// rather than a dictionary, so their order is kept and this type does not reject duplicate
        /// keys.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public IEnumerable<KeyValuePair<string, string>> RenderingOptions { get; set; }
    }
}
