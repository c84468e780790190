namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Status of interview operation (rendering, engine running) used in data collection interview API.
    /// </summary>
    public class InterviewStatus
    {
        /// <summary>
        /// Status code.
        /// </summary>
        public InterviewStatusCode StatusCode { get; set; }
        /// <summary>
        /// Reason for failed rendering.
        /// </summary>
        public string StatusReason { get; set; }

        /// <summary>
        /// Redirect URL for http calls
        /// </summary>
        private string _relocationUrl;

        /// <summary>
        /// Stores the value as given but returns it trimmed. Null stays null.
        /// </summary>
        public string RelocationUrl
        {
            get => _relocationUrl?.Trim();
            set => _relocationUrl = value;
        }

        /// <summary>
        /// True when interview is finished.
        /// </summary>
        public bool InterviewFinished { get; set; }

        /// <summary>
        /// Interview end reason. This should be TordeRia.Nfield.InterviewEngine.NfieldCore.SurveyLinkType enum but due to backward compatibility problem with data collection it is cast to int
        /// </summary>
        public int EndReason { get; set; }
        /// <summary>
        /// Marks the interview as a test run, not a live one.
        /// </summary>
        public bool IsTestInterview { get; set; }
    }
}
