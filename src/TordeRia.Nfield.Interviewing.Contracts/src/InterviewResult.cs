/*
 * Result of an interview step: its status, the screen, the button name, the start, survey, domain,
 * respondent and interview ids, the language, a numeric ETag and tracking parameters as key-value
 * pairs.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class InterviewResult
    {
        public InterviewStatus Status { get; set; }
        public Screen Screen { get; set; }
        public string ButtonName { get; set; }
        public string StartId { get; set; }
        public string SurveyId { get; set; }
        public string DomainId { get; set; }
        public string RespondentKey { get; set; }
        public string InterviewId { get; set; }
        public string Language { get; set; }
        public long ETag { get; set; }
        public IEnumerable<KeyValuePair<string, string>> TrackingParameters { get; set; }
    }
}
