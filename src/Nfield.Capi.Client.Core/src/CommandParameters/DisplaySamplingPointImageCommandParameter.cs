/*
 * Carries the survey and sampling point ids whose image is to be shown, and ToString lists both
 * ids.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class DisplaySamplingPointImageCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }

        public string SamplingPointId { get; set; }

        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Sampling point id: " + SamplingPointId;
        }
    }
}
