/*
 * Carries the survey, interview, sampling point and address ids whose ongoing interview data is to
 * be discarded. ToString lists all four, separated by periods.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class DiscardOngoingInterviewDataCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public string InterviewId { get; set; }
        public string SamplingPointId { get; set; }
        public string AddressId { get; set; }

        public override string ToString()
        {
            return "Survey id: " + SurveyId + ". Interview id: " + InterviewId + ". SamplingPointId id: " + SamplingPointId + ". AddressId id: " + AddressId;
        }

    }
}
