namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// Used for qc function isStratificationRejected() to check is there a rejected reason. 
    /// Extension in InterviewExecution to reset rejected reason - such as back navigation. 
    /// </summary>
    public interface IStratificationExtension
    {
        /// <summary>
        /// Public to reflect errors on function isStratificationRejected() if state property retains errors while back navigating.
        /// </summary>
        string LastStratificationRejectionReason { get; set; }

        /// <summary>
        /// Reset the reason string for interviewexecution backnavigation
        /// </summary>
        /// <param name="reason">reason to store for isSratificationRejected() function queries.</param>
        void ResetLastStratificationRejectionReason(string reason);
    }
}
