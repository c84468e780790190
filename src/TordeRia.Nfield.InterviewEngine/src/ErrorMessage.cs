using JetBrains.Annotations;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Id identifies the message; MessageFormat is a .NET format string filled with variable
    /// values.
    /// </summary>
    [PublicAPI]
    public class ErrorMessage
    {
        /// <summary>
        /// Id of error message
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Message containing format string for .Net format strings and variable values, based on <see cref="Id"/>
        /// </summary>
        public string MessageFormat { get; set; }
    }
}
