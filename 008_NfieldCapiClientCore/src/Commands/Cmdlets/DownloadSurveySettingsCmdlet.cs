/*
 * Produces the effective settings for one survey: each setting definition marked for the CAPI
 * client, with the server's value where the server sent one and the definition's default
 * otherwise. Server settings that match no such definition are dropped by the join.
 */
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    // Download surveysettings for a survey
    [CmdletDefinition("DownloadSurveySettings")]
    internal sealed class DownloadSurveySettingsCmdlet : CmdletWithResultBase<IEnumerable<SurveySetting>, SurveyIdParameters>
    {
        private readonly ILogger _log;
        private readonly IClientSession _clientSession;

        public DownloadSurveySettingsCmdlet(ILogger log, IClientSessionProvider clientSessionProvider)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");

            _log = log.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
        }

        protected override IEnumerable<SurveySetting> Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            var surveyId = parameters.SurveyId;

            _log.WithCustomProperty("SurveyId", surveyId).Verbose("Downloading survey settings");

            var defaultSetttings = SurveySettingDefinition.All.Where(n => n.SendToCapiClient).Select(
                s => new SurveySetting { SurveyId = surveyId, Setting = s.Name, Value = s.DefaultValue }).ToList();

            var settings = _clientSession.DownloadData<SurveySetting[]>("SurveySettings/" + surveyId);
            // Example: definitions A (default 1) and B (default 2), and the server sends B=5 and
            // C=9; the join yields B=5, C is dropped, and the Except adds A=1, provided the
            // comparer matches B=5 with the default B entry.
            var surveySetting = from ss in settings
                                join ps in defaultSetttings on ss.Setting equals ps.Setting
                                select new SurveySetting { SurveyId = surveyId, Setting = ss.Setting, Value = ss.Value };
            // The returned sequence is lazy, so the join is re-evaluated over the already
            // downloaded array each time it is enumerated.
            return surveySetting.Concat(defaultSetttings.Except(surveySetting, new SurveySettingComparer()));
        }
    }
}
