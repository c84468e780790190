/*
 * Groups the sampling point, address and survey ids in one object.
 */
namespace Nfield.Capi.Client.Core.Model
{
    public class InterviewIdsViewModel
    {
        public string SamplingPointId { get; set; }
        public string AddressId { get; set; }
        public string SurveyId { get; set; }
    }
}
