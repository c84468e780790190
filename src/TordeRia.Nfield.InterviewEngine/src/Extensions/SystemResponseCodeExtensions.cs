/*
 * Sorts a SystemResponseCode into final, temporary or unknown with one switch, which callers reach
 * as an extension method on the enum value.
 */
namespace TordeRia.Nfield.InterviewEngine.Extensions
{
    /// <summary>
    /// Extensions methods for SystemResponseCode enum
    /// </summary>
    public static class SystemResponseCodeExtensions
    {
        /// <summary>
        /// Checks whether final or temporary
        /// </summary>
        /// <param name="code">Input response code</param>
        /// <returns>Final (true), Temporary (false) or null (unknown)</returns>
        public static bool? IsFinal(this SystemResponseCode code)
        {
            // The switch has no default branch, so the answer depends on which of the two case
            // groups lists the code; a code in neither group falls through to the null return
            // below.
            switch (code)
            {
                // Codes in this group return true, the final case in the doc comment; for example,
                // Refusal or Duplicate yields true.
                case SystemResponseCode.NotExistingNumber:
                case SystemResponseCode.WrongNumber:
                case SystemResponseCode.Refusal:
                case SystemResponseCode.Successful:
                case SystemResponseCode.Usable:
                case SystemResponseCode.SystemError:
                case SystemResponseCode.StratificationReached:
                case SystemResponseCode.Aborted:
                case SystemResponseCode.Mend:
                case SystemResponseCode.RefusedRetry:
                case SystemResponseCode.Blacklisted:
                case SystemResponseCode.Duplicate:
                case SystemResponseCode.Used:
                case SystemResponseCode.Abandoned:
                case SystemResponseCode.SurveyNotStarted:
                case SystemResponseCode.FieldworkStopped:
                case SystemResponseCode.InterviewAlreadyCompleted:
                case SystemResponseCode.RespondentKeyRequired:
                case SystemResponseCode.RespondentKeyDoesNotExist:
                case SystemResponseCode.SurveyNotFound:
                case SystemResponseCode.RedirectionInternalError:
                case SystemResponseCode.Test:
                case SystemResponseCode.StoppedByInterviewer:
                case SystemResponseCode.ResetByInterviewer:
                    return true;

                // Codes in this group return false, the temporary case; for example, Busy or
                // Appointment yields false.
                case SystemResponseCode.Unused:
                case SystemResponseCode.NoAnswer:
                case SystemResponseCode.AnswerMachine:
                case SystemResponseCode.Busy:
                case SystemResponseCode.Appointment:
                case SystemResponseCode.DefiniteAppointment:
                case SystemResponseCode.Interrupted:
                case SystemResponseCode.TimedOut:
                case SystemResponseCode.EmergencyStop:
                case SystemResponseCode.Active:
                case SystemResponseCode.HandedOver:
                case SystemResponseCode.SystemStopped:
                    return false;


            }

            // Reached for any value named in neither group, such as an integer cast to the enum
            // that matches no case, so callers must treat null apart from false.
            return null;
        }
    }
}
