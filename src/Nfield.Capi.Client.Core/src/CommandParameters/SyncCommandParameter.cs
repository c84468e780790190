using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Sync request; SamplingPointId narrows a survey sync to one point.
    /// </summary>
    public class SyncCommandParameter : CommandParameterBase
    {
        public SyncType SyncType { get; set; }
        public string SurveyId { get; set; }
        public string SamplingPointId { get; set; }
        public bool IsInitialLogOn { get; set; }

        public override string ToString()
        {
            return string.Format("Survey Id: {0}, Sampling point Id: {1}, Sync type: {2}, IsInitialLogOn: {3}",
                SurveyId, SamplingPointId, SyncType, IsInitialLogOn);
        }
    }
}
