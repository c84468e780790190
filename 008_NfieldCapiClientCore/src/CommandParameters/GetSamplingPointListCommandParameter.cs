/*
 * Carries one unchecked survey id, which ToString prints after the label "Survey id: ".
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// GetSamplingPointListCommandParameter
    /// </summary>
    public class GetSamplingPointListCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}".FormatInvariant(SurveyId);
        }
    }
}
