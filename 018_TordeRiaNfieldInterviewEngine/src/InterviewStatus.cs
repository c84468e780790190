using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Represents the state that the <see cref="ICatiInterviewService"/> service is in
    /// </summary>
    public class InterviewStatus
    {
        /// <summary>
        /// The actual state
        /// </summary>
        public InterviewStatusCode StatusCode { get; set; }

        /// <summary>
        /// Additional (optional) information about the cause of a specific state (for instance the reason for an error)
        /// </summary>
        public string StatusReason { get; set; }

        /// <summary>
        /// Contains the URL to which the respondent will be redirected in case the interview URL used is
        /// valid and the sample record says that the respondent should be redirected somewhere else,
        /// otherwise <see langword="null"/>
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
        public string RelocationUrl { get; set; }

        /// <summary>
        /// A value indicating whether the interview is finished (i.e. the successful or unsuccessful end screen has been shown to the respondent)
        /// </summary>
        public bool InterviewFinished { get; set; }

        /// <summary>
        /// When the interview is unsuccessful this number represents the reason code for the end
        /// </summary>
        public int EndReason { get; set; }

        /// <summary>
        /// Used to indicate if a test interview should be started instead of a live one.
        /// </summary>
        public bool IsTestInterview { get; set; }
    }
}
