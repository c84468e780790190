/*
 * Carries the survey id whose response codes are requested, and ToString labels that id.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class GetResponseCodeListCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }

        public override string ToString()
        {
            return "Survey id: " + SurveyId;
        }
    }
}
