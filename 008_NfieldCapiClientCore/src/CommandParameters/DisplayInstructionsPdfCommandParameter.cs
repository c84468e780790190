/*
 * Carries one survey id with no validation; ToString prints it after the label "Survey id: ".
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// DisplayInstructionsPdfCommandParameter
    /// </summary>
    public class DisplayInstructionsPdfCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}".FormatInvariant(SurveyId);
        }
    }
}
