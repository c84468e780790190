using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Group of dialog elements (paragraphs, answer categories...)
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// Identifies a segment
        /// </summary>
        public string SegmentId { get; set; }

        /// <summary>
        /// Identifies whether a segment is active or not
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Question text, explanations and supportive images...
        /// </summary>
        public IEnumerable<Group> Groups { get; set; }

        /// <summary>
        /// Error code for the last validation
        /// </summary>
        public ValidationErrorCode ValidationError { get; set; }

        /// <summary>
        /// Error text for the last validation
        /// </summary>
        public string ValidationErrorText { get; set; }

        /// <summary>
        /// Instructions to the renderer on how to visually layout the available categories
        /// example: display as a table of radio buttons
        /// </summary>
        public string RenderingDirective { get; set; }

        /// <summary>
        /// Additional mode specific settings
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public IEnumerable<KeyValuePair<string, string>> RenderingOptions { get; set; }
    }
}
