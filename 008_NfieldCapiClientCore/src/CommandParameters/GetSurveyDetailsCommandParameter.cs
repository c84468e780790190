/*
 * Carries one unchecked survey id; ToString prints it after the label "Survey id: ".
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// GetSurveyDetailsCommandParameter
    /// </summary>
    public class GetSurveyDetailsCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}".FormatInvariant(SurveyId);
        }
    }
}
