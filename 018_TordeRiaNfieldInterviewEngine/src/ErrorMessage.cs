using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// ErrorMessage that can be shown when validating an question screen
    /// </summary>
    public class ErrorMessage
    {
        /// <summary>
        /// The ID of the error message
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The error message to display (formatted as a C Sharp format string using named replacement parameters in braces)
        /// </summary>
        public string MessageFormat { get; set; }
    }
}
