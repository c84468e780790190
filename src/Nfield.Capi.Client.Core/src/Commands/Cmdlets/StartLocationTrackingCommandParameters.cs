/*
 * Holds the survey id, an auto-stop flag and a required accuracy for starting location tracking.
 */
using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    public class StartLocationTrackingCommandParameters : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public bool AutoStop { get; set; }
        public int RequiredAccuracy { get; set; }
    }
}
