/*
 * Carries the survey id for a GPS check command; ToString renders it as 'Survey id: <id>'.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    using TordeRia;

    public class CheckGpsCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}".FormatInvariant(this.SurveyId);
        }
    }
}
