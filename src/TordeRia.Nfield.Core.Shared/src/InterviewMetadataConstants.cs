namespace TordeRia.Nfield
{
    public static class InterviewMetadataConstants
    {
        /// <summary>
        /// The value is in minutes.
        /// </summary>
        public const int InterviewSessionTimeout = 15;  // The interview session timeout (in minutes)

        // Used in metadata
        public const string InterviewType = "InterviewType";
        public const string InterviewStartTime = "InterviewStartTime";
        public const string InterviewPaused = "InterviewPaused";
    }
}
