/*
 * Carries a survey id and a sampling point id, neither checked; ToString prints both, survey
 * first.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// GetAddressListCommandParameter
    /// </summary>
    public class GetAddressListCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public string SamplingPointId { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}, Sampling point id: {1}".FormatInvariant(SurveyId, SamplingPointId);
        }
    }
}
