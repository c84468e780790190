namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Reasons why an interview would end
    /// </summary>
    public enum InterviewEndReason
    {
        /// <summary>
        /// Zero is the default value, meaning no end reason has been set.
        /// </summary>
        None = 0,

        /// <summary>
        /// The respondent completed the interview (screen routing has reached the terminate command in the script)
        /// </summary>
        Successful = 18, // this number not in interview reasons table, but is a good result

        /// <summary>
        /// The respondent had less than perfect match with lower level of quota plan, but still screened in
        /// (screen routing has reached the terminate command in the script)
        /// </summary>
        NotSuccessfulButUsable = 19, // also not in table, but may be useful if we only want to count perfect screened

        /// <summary>
        /// Paused ends this session without a result, so the interview can be resumed later.
        /// </summary>
        Paused = 29,

        /// <summary>
        /// The 100-plus codes are stops caused by the system or the interviewer, not answers given
        /// by the respondent.
        /// </summary>
        TimedOut = 101,

        EmergencyStop = 102,

        Test = 103,

        StoppedByInterviewer = 104
    }
}
