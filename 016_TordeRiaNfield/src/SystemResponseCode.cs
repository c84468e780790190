/*
 * Response codes in explicit numeric bands: Unused is 0, Successful starts an implicit run from 18
 * through 36, and TimedOut restarts it at 101, ending at Active (106).
 */
namespace TordeRia.Nfield
{
    public enum SystemResponseCode
    {
        Unused = 0,
        Successful = 18,
        /// <summary>
        /// Inserting a member above shifts every later implicit number.
        /// </summary>
        Usable,
        SystemError,
        StratificationReached,
        Aborted,
        Mend,
        RefusedRetry,
        Blacklisted,
        Duplicate,
        Used,
        Abandoned,
        Interrupted,
        SurveyNotStarted, //30
        FieldworkStopped,
        InterviewAlreadyCompleted,
        RespondentKeyRequired,
        RespondentKeyDoesNotExist,
        SurveyNotFound,
        RedirectionInternalError, //36
        TimedOut = 101,
        EmergencyStop,
        Test,
        StoppedByInterviewer,
        ResetByInterviewer,
        Active // 106
    }


}
