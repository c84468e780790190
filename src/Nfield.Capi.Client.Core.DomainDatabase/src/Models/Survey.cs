/*
 * Entity for a survey as held for one interviewer, with its work package, interview counts and
 * whether the last sync succeeded.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    public class Survey
    {
        public string SurveyId { get; set; }
        public string SurveyName { get; set; }
        /// <summary>
        /// These counts are not nullable, unlike those on SamplingPoint, so they default to zero.
        /// </summary>
        public long Successful { get; set; }
        public long Unsuccessful { get; set; }
        public string WorkPackage { get; set; }
        public string WorkPackageDescription { get; set; }
        public long TestInterviews { get; set; }
        public long DroppedOutInterviews { get; set; }
        public string InterviewerId { get; set; }
        public bool IsLastSyncSuccessful { get; set; }
    }
}
