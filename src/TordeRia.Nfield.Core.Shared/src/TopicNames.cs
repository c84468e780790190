/*
 * Holds three const strings; as consts, their values are compiled into each calling assembly.
 */
namespace TordeRia.Nfield
{
    public static class TopicNames
    {
        public const string InterviewingUrlUpdate = "InterviewingUrlUpdate";
        public const string ToInterviewing = @"tointerviewing";

        public const string SurveyIsBlockedUpdate = "SurveyIsBlockedUpdate";
    }
}
