using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// Names the survey whose location tracking stops.
    /// </summary>
    public class StopLocationTrackingCommandParameters : CommandParameterBase
    {
        public string SurveyId { get; set; }
    }
}
