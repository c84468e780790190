/*
 * Mutable holder for the survey, sampling point, address and interviewer ids.
 */
namespace Nfield.Capi.Client.Core.Business.Models
{
    public class AddressIdentifier
    {
        public string SurveyId { get; set; }
        public string SamplingPointId { get; set; }
        public string AddressId { get; set; }
        public string InterviewerId { get; set; }
    }
}
