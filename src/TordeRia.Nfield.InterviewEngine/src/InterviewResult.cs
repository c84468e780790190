namespace TordeRia.Nfield.InterviewEngine
{
    using System;

    /// <summary>
    /// Result of interview operation (rendering, engine running) used in data collection interview API.
    /// </summary>
    public class InterviewResult
    {
        /// <summary>
        /// Interview status.
        /// </summary>
        public InterviewStatus Status { get; set; }
        /// <summary>
        /// Rendering screen.
        /// </summary>
        public Screen Screen { get; set; }

        /// <summary>
        /// Name ID of the pressed button.
        /// </summary>
        public string ButtonName { get; set; }

        /// <summary>
        /// StartId and RespondentKey carry caller identifiers through unchanged.
        /// </summary>
        public string StartId { get; set; }
        public string RespondentKey { get; set; }

        /// <summary>
        /// DomainId for database
        /// </summary>
        public string DomainId { get; set; }

        /// <summary>
        /// Survey id
        /// </summary>
        public string SurveyId { get; set; }

        /// <summary>
        /// Etag value storage
        /// </summary>
        public Int64 ETag { get; set; }
    }
}
