/*
 * Queues a background sync for one survey, but only when that survey's stored settings report
 * auto-sync as enabled. The settings are checked first and the enqueue follows, so a survey with
 * auto-sync off is left untouched.
 */
using System.Threading;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("KickoffAutoSync")]
    internal sealed class KickoffAutoSyncCmdlet : CmdletBase<SurveyIdParameters>
    {
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly IAutoSyncService _autoSyncService;

        public KickoffAutoSyncCmdlet(ISurveySettingsRepository surveySettingsRepository,
            IAutoSyncService autoSyncService)
        {
            Ensure.ArgumentNotNull(surveySettingsRepository, nameof(surveySettingsRepository));
            Ensure.ArgumentNotNull(autoSyncService, nameof(autoSyncService));

            _surveySettingsRepository = surveySettingsRepository;
            _autoSyncService = autoSyncService;
        }

        protected override void Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));
            
            if (_surveySettingsRepository.GetSurveySettings(parameters.SurveyId).IsAutoSyncEnabled())
            {
                // CancellationToken.None means this cmdlet offers no way to cancel the enqueue
                // call itself.
                _autoSyncService.EnqueueSync(parameters.SurveyId, CancellationToken.None);
            }
        }
    }
}
