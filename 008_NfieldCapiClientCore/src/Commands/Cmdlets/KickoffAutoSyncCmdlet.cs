/*
 * Queues an automatic synchronization for a survey, but only when that survey's stored settings
 * have the automatic synchronization setting set to true; otherwise it does nothing.
 */
using System.Diagnostics.CodeAnalysis;
using TordeRia;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("KickoffAutoSync")]
    internal sealed class KickoffAutoSyncCmdlet : CmdletBase<SurveyIdParameters>
    {
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly IAutoSyncService _autoSyncService;

        public KickoffAutoSyncCmdlet(ISurveySettingsRepository surveySettingsRepository, IAutoSyncService autoSyncService)
        {
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
            Ensure.ArgumentNotNull(autoSyncService, "autoSyncService");

            this._surveySettingsRepository = surveySettingsRepository;
            this._autoSyncService = autoSyncService;
        }

        /// <summary>
        /// Suppresses analyzer rule CA1062 for the parameter, whose null check is made by
        /// Ensure.ArgumentNotNull on the first line.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        protected override void Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            // The setting is read as a bool using the setting definition converted to its string
            // key; the cmdlet only enqueues, so the sync itself is left to the auto sync service.
            if (this._surveySettingsRepository.GetSurveySettings(parameters.SurveyId).GetSettingValue<bool>((string)SurveySettingDefinition.SurveyAutomaticSynchronization))
            {
                this._autoSyncService.EnqueueSync(parameters.SurveyId);
            }
        }
    }
}
