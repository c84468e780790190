/*
 * Groups the interview records of one survey with its domain, id and name; the list starts empty
 * and can be filled but not replaced.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.ServerData
{
    public class SurveyInterviewData
    {
        public SurveyInterviewData()
        {
            InterviewData = new List<InterviewData>();
        }
        public string DomainId { get; set; }
        public string SurveyId { get; set; }
        public string SurveyName { get; set; }

        public ICollection<InterviewData> InterviewData { get; private set; }
    }
}
