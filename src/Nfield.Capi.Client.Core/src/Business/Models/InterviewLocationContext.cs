namespace Nfield.Capi.Client.Core.Business.Models
{
    /// <summary>
    /// Location data for one interview. The nullable fields stay null until a reading or
    /// requirement is known.
    /// </summary>
    public class InterviewLocationContext
    {
        public string SurveyId { get; set; }

        public string InterviewId { get; set; }

        public double? RequiredAccuracy { get; set; }

        public double? CurrentAccuracy { get; set; }

        public int? LocationWaitSeconds { get; set; }

        public double? Longitude { get; set; }

        public double? Latitude { get; set; }

        public bool IsGeolocationEnabled { get; set; }

        /// <summary>
        /// How the location check stands, as the location page last set it.
        /// </summary>
        public string LocationValidationState { get; set; }
    }
}
