/*
 * Carries the survey, sampling point and address ids whose contacts are requested. ToString lists
 * the three ids from survey down to address.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class GetContactListCommandParameter : CommandParameterBase
    {
        public string AddressId { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }

        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Sampling point id: " + SamplingPointId + ", Address id: " + AddressId;
        }
    }
}
