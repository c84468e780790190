using System.CodeDom.Compiler;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Result of an async call to the <see cref="ICatiInterviewService"/>
    /// </summary>
    public class InterviewResult
    {
        /// <summary>
        /// Check StatusCode before using the other members: Completed and Error describe the
        /// service state, and StatusReason gives the cause.
        /// </summary>
        public InterviewStatus Status { get; set; }

        public Screen Screen { get; set; }

        public string ButtonName { get; set; }

        /// <summary>
        /// Start id and respondent key are the values that IInterviewFactory takes to create an
        /// interview again.
        /// </summary>
        public string StartId { get; set; }
        
        public string RespondentKey { get; set; }
    }
}
