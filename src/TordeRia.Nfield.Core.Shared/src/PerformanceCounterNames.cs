/*
 * String names for the performance counter category and the counters inside it, one per factory
 * property, with each averaging name followed by its Base partner.
 */
namespace TordeRia.Nfield
{
    public static class PerformanceCounterNames 
    {
        public const string NfieldPerformanceCountersCategory = "NfieldPerformanceCounters";
        public const string AverageInterviewStoreDataTime = "AverageInterviewStoreDataTime";
        public const string AverageInterviewStoreDataTimeBase = "AverageInterviewStoreDataTimeBase";
        /// <summary>
        /// The constant names say Timer while the stored strings say StartUp, so the category holds
        /// counters named by the strings rather than by the constant names.
        /// </summary>
        public const string AverageInterviewStartupTimer = "AverageInterviewStartUp";
        public const string AverageInterviewStartupTimerBase = "AverageInterviewStartUpBase";
        public const string AverageInterviewScreenRenderTime = "AverageInterviewScreenRenderTime";
        public const string AverageInterviewScreenRenderTimeBase = "AverageInterviewScreenRenderTimeBase";
        public const string InterviewsRunning = "InterviewsRunning";
        public const string InterviewsStarted = "InterviewsStarted";
        public const string SurveysLoaded = "SurveysLoaded";
    }
}
