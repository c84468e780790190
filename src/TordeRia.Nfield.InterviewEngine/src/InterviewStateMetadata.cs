namespace TordeRia.Nfield.InterviewEngine
{
    using System;

    /// <summary>
    /// Per-interview state kept alongside the engine state: link type, UTC start time and pause
    /// flag.
    /// </summary>
    public class InterviewStateMetadata
    {
        public SurveyLinkType InterviewType { get; set; }
        /// <summary>
        /// Date and time when the interview was started in UTC
        /// </summary>
        public DateTime InterviewStartTime { get; set; }
        /// <summary>
        /// True while the interview is paused.
        /// </summary>
        public bool InterviewPaused { get; set; }
    }
}
