/*
 * Carries a survey id and a sampling point id, neither validated; ToString prints both, survey
 * first.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// GetSamplingPointDetailsCommandParameter
    /// </summary>
    public class GetSamplingPointDetailsCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public string SamplingPointId { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}, Sampling point id: {1}".FormatInvariant(SurveyId, SamplingPointId);
        }
    }
}
