/*
 * A screen segment holding groups, with an active flag, a validation error code and text, a
 * rendering directive and options, custom properties, a variable name and a script id, linked back
 * to its screen.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class Segment 
    {
        public string SegmentId { get; set; }
        public bool IsActive { get; set; }
        public IEnumerable<Group> Groups { get; set; }
        public ValidationErrorCodes ValidationError { get; set; }
        public string ValidationErrorText { get; set; }
        public string RenderingDirective { get; set; }
        public IEnumerable<KeyValuePair<string, string>> RenderingOptions { get; set; }
        public IEnumerable<KeyValuePair<string, string>> CustomProperties { get; set; }
        public string VariableName { get; set; }
        public string ScriptId { get; set; }
        public Screen Screen { get; set; }
    }
}
