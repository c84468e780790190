/*
 * Groups interview records under one domain and survey; the collection starts empty and, with a
 * private setter, is filled in place.
 */
namespace Nfield.Capi.Client.Core.ServerData
{
    using System.Collections.Generic;

    public class SurveyInterviewData
    {
        public SurveyInterviewData()
        {
            this.InterviewData = new List<InterviewData>();
        }

        public string DomainId { get; set; }

        public string SurveyId { get; set; }

        public string SurveyName { get; set; }

        public ICollection<InterviewData> InterviewData { get; private set; }
    }
}
