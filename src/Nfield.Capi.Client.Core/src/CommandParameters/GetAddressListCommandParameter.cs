/*
 * Carries the survey and sampling point ids whose addresses are requested, and ToString lists both
 * in that order.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class GetAddressListCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public string SamplingPointId { get; set; }

        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Sampling point id: " + SamplingPointId;
        }
    }
}
