namespace TordeRia.Nfield
{
    /// <summary>
    /// Codes are explicit and not contiguous. 0 is Unused, the codes run 18 to 29 and 101 to 106,
    /// and values from 1 to 17 and 30 to 100 match no member, so a cast from them gives an unnamed
    /// value. Keep every number fixed when adding codes. Successful here is 18, unlike
    /// Specification.Successful (6), and EmergencyStop is 102, unlike
    /// StoreInterviewReason.EmergencyStopped (5); convert between these enums by name, not by cast.
    /// </summary>
    public enum SystemResponseCode
    {
        /// <summary>
        /// Entry not used 
        /// </summary>        
        Unused = 0,

        /// <summary>
        /// Successful
        /// </summary>
        Successful = 18,

        /// <summary>
        /// System Response Code - Usable - internal use only
        /// </summary>
        Usable = 19,

        /// <summary>
        /// System Response Code - SystemError - internal use only
        /// </summary>
        SystemError = 20,

        /// <summary>
        /// System Response Code - Stratification Reached - quota completed - for internal use only
        /// </summary>
        StratificationReached = 21,

        /// <summary>
        /// System Response Code - Aborted - for internal use only
        /// 
        /// </summary>
        Aborted = 22,

        /// <summary>
        /// System Response Code - Mend - for internal use only
        /// 
        /// </summary>
        Mend = 23,

        /// <summary>
        /// System Response Code - RefusedRetry - for internal use only
        /// 
        /// </summary>
        RefusedRetry = 24,

        /// <summary>
        /// System Response Code - Blacklisted - for internal use only
        /// 
        /// </summary>
        Blacklisted = 25,

        /// <summary>
        /// System Response Code - Duplicate - for internal use only
        /// 
        /// </summary>
        Duplicate = 26,

        /// <summary>
        /// System Response Code - Used - for internal use only
        /// 
        /// </summary>
        Used = 27,

        /// <summary>
        /// System Response Code - Abandoned - dialer
        /// </summary>
        Abandoned = 28,

        /// <summary>
        /// Interrupted (only used when the "take back" option is selected in the control centre)
        /// 
        /// </summary>
        Interrupted = 29,

        /// <summary>
        /// System Response Code - Timed Out
        /// 
        /// </summary>
        TimedOut = 101,

        /// <summary>
        /// Emergency Stop
        /// </summary>
        EmergencyStop = 102,

        /// <summary>
        /// System Response Code - Test
        /// 
        /// </summary>
        Test = 103,

        /// <summary>
        /// Stopped By Interviewer
        /// </summary>
        StoppedByInterviewer = 104,

        /// <summary>
        /// Reset by interviewer.
        /// </summary>
        ResetByInterviewer = 105,

        /// <summary>
        /// Active
        /// </summary>
        Active = 106,
    }
}
