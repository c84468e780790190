namespace Nfield.Capi.Client.Core.Interviewing
{
    using TordeRia.Logging;
    using TordeRia.Nfield.InterviewEngine;

    /// <summary>
    /// A thin wrapper for the interview.
    /// </summary>
    public class InterviewWrapper
    {
        /// <summary>
        /// Gets or sets the interview.
        /// </summary>
        public IInterview Interview { get; set; }
    }
}
