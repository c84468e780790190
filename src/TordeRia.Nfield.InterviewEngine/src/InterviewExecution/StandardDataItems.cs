/*
 * String constants for standard interview data items; each constant's value equals its own member
 * name, so InterviewId is "InterviewId" and so on through InterviewerId.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal static class StandardDataItems
    {
        public const string InterviewId = "InterviewId";

        public const string InterviewSubSurvey = "InterviewSubSurvey";

        public const string InterviewStartTime = "InterviewStartTime";

        public const string InterviewDuration = "InterviewDuration";

        public const string InterviewScreenCount = "InterviewScreenCount";

        public const string InterviewerId = "InterviewerId";
    }
}
