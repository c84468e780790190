/*
 * Carries the survey id whose details are requested, and ToString prints it with a label.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class GetSurveyDetailsCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }

        public override string ToString()
        {
            return "Survey id: " + SurveyId;
        }
    }
}
