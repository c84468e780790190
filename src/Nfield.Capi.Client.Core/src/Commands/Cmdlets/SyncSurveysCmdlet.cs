/*
 * Syncs the full list of surveys from the server. Local surveys whose ids are not in the list are
 * deleted, then each listed survey goes through the parallel handler to the invoker's
 * SyncSurveyAsync, with false as the second argument. The local id list is taken before any sync,
 * so it separates surveys that were already known from those new in this run, and the new ones get
 * a sync status update afterwards. A failure in one survey is swallowed only when the global sync
 * token is cancelled; otherwise it is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Threading;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncSurveys")]
    internal sealed class SyncSurveysCmdlet : CmdletBaseAsync<SyncSurveysParameters>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ILogger _log;
        private readonly ISurveysRepository _surveysRepository;
        private readonly ISyncPlugin _syncPlugin;
        private readonly IParallelHandler _parallelHandler;

        public SyncSurveysCmdlet(
            ICmdletInvoker cmdletInvoker,
            ISurveysRepository surveysRepository,
            ILogger log,
            ISyncPluginProvider syncPluginProvider,
            IParallelHandler parallelHandler)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(surveysRepository, nameof(surveysRepository));
            Ensure.ArgumentNotNull(syncPluginProvider, nameof(syncPluginProvider));
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(parallelHandler, nameof(parallelHandler));

            _cmdletInvoker = cmdletInvoker;
            _surveysRepository = surveysRepository;
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            _log = log.ForContext(GetType());
            _parallelHandler = parallelHandler;
        }

        protected override async Task ExecuteAsync(SyncSurveysParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));
            var surveysList = parameters.SurveysList.ToList();

            // AsParallel may reorder the ids; order does not matter here because these lists are
            // only used with Except and Contains.
            var surveyIdsOnServer = surveysList.Select(x => x.SurveyId).AsParallel().ToList();
            var localSurveyIds = _surveysRepository.FindSurveysForDomain().Select(s => s.SurveyId).AsParallel().ToList();
            // Deletion runs before the try, so a failure there escapes without the error log
            // below.
            await DeleteLocalSurveysAsync(localSurveyIds, surveyIdsOnServer).ConfigureAwait(false);

            try
            {
                // The count is sent even when it is zero, while the message goes out only for a
                // non-empty list.
                _syncPlugin.NotifyUiDownloadSurveyCount(surveysList.Count);
                if (surveysList.Any())
                {
                    _syncPlugin.NotifyUiDownloadMessage("surveys", null, false);
                }

                await _parallelHandler.ExecuteAsync(surveysList,
                        async survey => { await ProcessDelegateAsync(survey, localSurveyIds).ConfigureAwait(false); },
                        CancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Logs the failure, then rethrows the inner exception with its original stack
                // trace, or the original exception if there is no inner one.
                _log.Error(e, $"Downloading surveys failed");
                if (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                throw;
            }
        }

        internal async Task ProcessDelegateAsync(SurveyMediaFiles survey, List<string> localSurveyIds)
        {
            var surveyId = survey.SurveyId;
            try
            {
                await _cmdletInvoker.SyncSurveyAsync(survey, false, CancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Once the global sync token is set, any exception counts as a cancel, so this
                // survey ends silently and its sync status is not updated.
                if (SyncCancellationToken.CancellationSyncToken.IsCancellationRequested)
                {
                    _log.Information($"Cancelling per user request {surveyId}.");
                    return;
                }

                _log.WithCustomProperty("surveyId", surveyId).Error(e, "Downloading survey failed");
                throw;
            }

            //If we don't know this survey then we need to start the media download manually (because it was just added to our database).
            if (!localSurveyIds.Contains(surveyId))
            {
                await _cmdletInvoker.UpdateSyncStatusAsync(SyncType.Surveys, surveyId, true, CancellationToken).ConfigureAwait(false);
            }
        }

        private async Task DeleteLocalSurveysAsync(IEnumerable<string> localSurveyIds, IEnumerable<string> surveyIdsOnServer)
        {
            // Example: local {A, B} and server {B, C} delete only A. Awaiting inside the loop
            // deletes one survey at a time, and the first failure stops the rest.
            var surveysToDelete = localSurveyIds.Except(surveyIdsOnServer);
            foreach (var surveyToDelete in surveysToDelete)
            {
                await _cmdletInvoker.DeleteSurveyAsync(surveyToDelete, false, CancellationToken).ConfigureAwait(false);
            }
        }
    }
}
