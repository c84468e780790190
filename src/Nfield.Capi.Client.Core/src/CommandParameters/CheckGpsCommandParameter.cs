/*
 * Carries the survey id for a GPS check, and ToString prints it with a label.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class CheckGpsCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }

        public override string ToString()
        {
            return "Survey id: " + SurveyId;
        }
    }
}
