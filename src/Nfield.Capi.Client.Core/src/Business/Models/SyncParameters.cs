/*
 * Mutable input for a sync run: sync type and scope, the initial-logon flag, a cancellation token
 * and a plugin.
 */
using System.Threading;
using Nfield.Capi.Client.Core.Plugins;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Business.Models
{
    public class SyncParameters
    {
        public SyncType SyncType { get; set; }
        public string SurveyId { get; set; }
        public string SamplingPointId { get; set; }
        public bool IsInitialLogOn { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public ISyncPlugin SyncPlugin { get; set; }
    }
}
