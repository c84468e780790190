/*
 * Response codes that end or classify an interview, as passed to IInterview.EndWithReason. Values
 * are explicit. Codes 1 to 36 mix dialing outcomes such as Busy with results such as Successful at
 * 18, and codes 101 to 108 are non-completes. No member uses 9 to 17 or 37 to 100, so any stored
 * number must match these exact values.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public enum SystemResponseCode
    {
        //(0-99: Unused)
        Unused = 0,
        NoAnswer = 1,
        AnswerMachine = 2,
        Busy = 3,
        NotExistingNumber = 4,
        WrongNumber = 5,
        Appointment = 6,
        DefiniteAppointment = 7,
        Refusal = 8,
        //(18) No of interviews used in quotas recognized as an "interview"
        Successful = 18,
        Usable = 19,
        SystemError = 20,
        StratificationReached = 21,
        Aborted = 22,
        Mend = 23,
        RefusedRetry = 24,
        Blacklisted = 25,
        Duplicate = 26,
        Used = 27,
        Abandoned = 28,
        Interrupted = 29,
        SurveyNotStarted = 30,
        FieldworkStopped = 31,
        InterviewAlreadyCompleted = 32,
        RespondentKeyRequired = 33,
        RespondentKeyDoesNotExist = 34,
        SurveyNotFound = 35,
        RedirectionInternalError = 36,
        //(101-199: Non-completes)
        TimedOut = 101,
        EmergencyStop = 102,
        Test = 103,
        StoppedByInterviewer = 104,
        ResetByInterviewer = 105,
        Active = 106,
        HandedOver = 107,
        SystemStopped = 108
    }
}
