/*
 * Carries a sync type, survey and sampling point ids and an initial-logon flag, none of them
 * validated; ToString prints all four in that order.
 */
using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// SyncCommandParameter
    /// </summary>
    public class SyncCommandParameter : CommandParameterBase
    {
        public SyncType SyncType { get; set; }
        public string SurveyId { get; set; }
        public string SamplingPointId { get; set; }
        public bool IsInitialLogOn { get; set; }

        public override string ToString()
        {
            return "Sync type: {0}, Survey Id: {1}, Sampling point Id: {2}, Initial log on: {3}".FormatInvariant(
                SyncType, SurveyId, SamplingPointId, IsInitialLogOn);
        }
    }
}
