namespace TordeRia.Nfield.InterviewEngine
{
    using System.Collections.Generic;

    /// <summary>
    /// One question or display unit on a screen, holding its groups, any validation error and its
    /// rendering data.
    /// </summary>
    public class Segment
    {
        public string SegmentId { get; set; }
        /// <summary>
        /// Distinguishes segments that can be answered now from those shown for context.
        /// </summary>
        public bool IsActive { get; set; }
        public IEnumerable<Group> Groups { get; set; }
        /// <summary>
        /// An error code that explaints why the answer was not valid.
        /// </summary>
        public ValidationErrorCode ValidationError { get; set; }
        /// <summary>
        /// A custom error message. For example "Value must be in range x-y" when ValidationError is Range.
        /// </summary>
        public string ValidationErrorText { get; set; }
        /// <summary>
        /// The rendering directive to use in UI (widgets in web spa).
        /// </summary>
        public string RenderingDirective { get; set; }
        /// <summary>
        /// Options read together with RenderingDirective.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> RenderingOptions { get; set; }
        /// <summary>
        /// Key-Value pairs used by the client for rendering (of non-standard elements)
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> CustomProperties { get; set; }
        /// <summary>
        /// The Name associated with this segment in the questionnaire
        /// </summary>
        public string VariableName { get; set; }
        /// <summary>
        /// Name of the script to store in the output
        /// </summary>
        public string ScriptId { get; set; }
    }
}
