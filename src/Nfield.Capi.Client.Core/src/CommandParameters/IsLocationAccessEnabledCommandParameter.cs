/*
 * Carries the survey id for the location-access check, and ToString prints that id with a label.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class IsLocationAccessEnabledCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public override string ToString()
        {
            return "Survey id: " + SurveyId;
        }
    }
}
