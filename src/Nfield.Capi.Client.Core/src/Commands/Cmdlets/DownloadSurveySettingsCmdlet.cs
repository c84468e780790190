/*
 * Builds a survey's settings list as the capi client should see it. Each definition marked for the
 * client takes the server's value when the join finds one and its default otherwise. Server
 * settings without a matching definition are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// Downloads the survey settings for the selected survey.
    /// </summary>
    [CmdletDefinition("DownloadSurveySettings")]
    internal sealed class DownloadSurveySettingsCmdlet : CmdletWithResultBaseAsync<IEnumerable<SurveySettingModel>, SurveyIdParameters>
    {
        #region Private Members

        private readonly ILogger _log;
        private readonly ISurveySettingsClient _surveySettingsClient;

        #endregion

        #region Ctor

        public DownloadSurveySettingsCmdlet(ILogger log, ISurveySettingsClient surveySettingsClient)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(surveySettingsClient, nameof(surveySettingsClient));

            this._log = log.ForContext(this.GetType());
            this._surveySettingsClient = surveySettingsClient;
        }

        #endregion

        #region Methods

        protected override async Task<IEnumerable<SurveySettingModel>> ExecuteAsync(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            var surveyId = parameters.SurveyId;

            this._log.WithCustomProperty("surveyId", surveyId).Information("Downloading survey settings");

            // The default list holds one model per definition whose SendToCapiClient flag is set,
            // with that definition's name and default value.
            var possibleSettings = SurveySettingDefinition.All
                .Where(n => n.SendToCapiClient)
                .Select(s => new SurveySettingModel { Setting = s.Name, Value = s.DefaultValue })
                .ToList();

            var currentSettings = await _surveySettingsClient.GetAsync(surveyId, CancellationToken).ConfigureAwait(false);

            // The inner join on setting name keeps only server settings that match a client
            // definition, carrying the server value. For example, definitions A and B with server
            // values for A and C yield only A.
            var joined = currentSettings
                .Join(possibleSettings,
                ss => ss.Setting,
                ps => ps.Setting,
                (ss, ps) => new SurveySettingModel { Setting = ss.Setting, Value = ss.Value });

            // Appends the defaults that SurveySettingComparer finds absent from the joined list,
            // so in the example B is added with its default. The query is lazy: it runs only when
            // the caller enumerates the result, and Concat and Except each enumerate the joined
            // query.
            var settings = joined
                .Concat(possibleSettings
                .Except(joined, new SurveySettingComparer()));

            return settings;
        }

        #endregion
    }
}
