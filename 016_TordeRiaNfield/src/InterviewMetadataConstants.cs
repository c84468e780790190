/*
 * Holds three interview metadata key strings (type, start time, paused) and a session timeout
 * constant of 15.
 */
namespace TordeRia.Nfield
{
    public static class InterviewMetadataConstants
    {
        public const int InterviewSessionTimeout = 15;
        public const string InterviewType = "InterviewType";
        public const string InterviewStartTime = "InterviewStartTime";
        public const string InterviewPaused = "InterviewPaused";
    }
}
