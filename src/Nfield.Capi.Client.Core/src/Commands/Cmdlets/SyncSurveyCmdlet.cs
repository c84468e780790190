/*
 * Downloads one survey's details, then syncs its media and fetches its quick code, plus sampling
 * points and the instructions PDF for sampling-point surveys and response codes for OnlineBasic
 * surveys, and finally stores the survey locally. Every download goes through the cmdlet invoker.
 * Media is awaited on its own first, then the remaining downloads are gathered as lambdas and
 * handed together to the parallel handler. A failure is rethrown as its inner exception, one level
 * down, while a failure caused by user cancellation ends the command quietly without storing
 * anything. On success the downloaded survey is merged with any stored copy before it is saved.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Threading;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncSurvey")]
    internal sealed class SyncSurveyCmdlet : CmdletBaseAsync<SyncSurveyParameters>
    {
        private readonly ILogger _log;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ISurveysRepository _surveysRepository;
        private readonly ISyncPlugin _syncPlugin;
        private readonly IParallelHandler _parallelHandler;

        public SyncSurveyCmdlet(
            ILogger log,
            ICmdletInvoker cmdletInvoker,
            ISurveysRepository surveysRepository,
            ISyncPluginProvider syncPluginProvider,
            IParallelHandler parallelHandler)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(surveysRepository, nameof(surveysRepository));
            Ensure.ArgumentNotNull(syncPluginProvider, nameof(syncPluginProvider));
            Ensure.ArgumentNotNull(parallelHandler, nameof(parallelHandler));

            _log = log.ForContext(GetType());
            _cmdletInvoker = cmdletInvoker;
            _surveysRepository = surveysRepository;
            // The plugin is read once here, so a later change to the provider's current plugin
            // does not reach this instance.
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            _parallelHandler = parallelHandler;
        }

        protected override async Task ExecuteAsync(SyncSurveyParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));
            // SurveyMediaFiles carries the survey id, so it must be present before anything is
            // downloaded.
            Ensure.ArgumentNotNull(parameters.SurveyMediaFiles, "SurveyMediaFiles");

            var updateIfExists = parameters.UpdateIfExists;
            var surveyMediaFiles = parameters.SurveyMediaFiles;
            var surveyId = surveyMediaFiles.SurveyId;

            _log.WithCustomProperty("surveyId", surveyId).Debug("Downloading Survey");
            var survey = await _cmdletInvoker.DownloadSurveyDetailsAsync(surveyId, CancellationToken).ConfigureAwait(false);
            // Progress is reported with a fixed default size, not the actual size of the
            // downloaded details.
            _syncPlugin.NotifyDownloadProgress(SyncSurveyParameters.DefaultSurveySize);

            var parallelTasks = new List<Func<Task>>();
            // The lambdas capture this copy because survey is reassigned below to the local survey
            // when updateIfExists finds one.
            var surveyCopy = survey;
            try
            {
                // Media sync is awaited before the other tasks are queued, so a media failure
                // stops the command before the quick code, sampling points or response codes are
                // fetched.
                await _cmdletInvoker.SyncSurveyMediaAsync(surveyMediaFiles, CancellationToken).ConfigureAwait(false);

                parallelTasks.Add(async () =>
                {
                    await ProcessQuickCodeAsync(surveyCopy, surveyId, CancellationToken).ConfigureAwait(false);
                });

                if (survey.IsSamplingPointsSurvey())
                {
                    parallelTasks.Add(async () => await _cmdletInvoker.SyncSamplingPointsAsync(surveyCopy, CancellationToken).ConfigureAwait(false));
                    parallelTasks.Add(async () => await ProcessInstructionsPdfAsync(surveyCopy, surveyId).ConfigureAwait(false));
                }

                // Response codes are only fetched for online surveys.
                if (survey.SurveyType == SurveyType.OnlineBasic)
                {
                    parallelTasks.Add(async () => await _cmdletInvoker.DownloadSurveyResponseCodesAsync(surveyId, CancellationToken).ConfigureAwait(false));
                }

                // The list always holds the quick code task, plus two for sampling-point surveys
                // and one for OnlineBasic surveys, and all of them are handed over in a single
                // call.
                await _parallelHandler.ExecuteAsync(parallelTasks, CancellationToken).ConfigureAwait(false);
            }
            catch (CapiSyncFailedException capiException)
            {
                // It counts as a user cancel only when the inner exception is a
                // TaskCanceledException and the global sync token is cancelled; a
                // TaskCanceledException without that flag falls through and is rethrown.
                if (capiException.InnerException is TaskCanceledException &&
                    SyncCancellationToken.CancellationSyncToken.IsCancellationRequested)
                {
                    _log.Information($"Cancelling per user request {survey.SurveyName}.");
                    // Returning here skips StoreSurvey, so a cancelled sync leaves the stored
                    // survey as it was.
                    return;
                }

                if (capiException.InnerException != null)
                {
                    // Rethrows the inner exception with its original stack trace instead of the
                    // wrapper; Throw does not return, so the throw below runs only when there is
                    // no inner exception.
                    ExceptionDispatchInfo.Capture(capiException.InnerException).Throw();
                }

                throw;
            }
            catch (Exception e)
            {
                // Exceptions thrown from the catch above are not caught here, because sibling
                // catch clauses do not handle each other's throws; this branch covers every other
                // exception type.
                if (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                throw;
            }

            // The lookup happens after all downloads succeed, so it reflects the local store at
            // that moment.
            var existingSurvey = _surveysRepository.FindSurvey(surveyId);
            if (updateIfExists)
            {
                if (existingSurvey != null)
                {
                    existingSurvey.SurveyName = survey.SurveyName;
                    existingSurvey.Settings = survey.Settings;
                }
                // With updateIfExists, only name and settings are refreshed; if no local survey
                // exists, the downloaded one is stored.
                survey = existingSurvey ?? survey;
            }
            else
            {
                // Example: with no local survey this is true; a local survey whose last sync
                // failed keeps false, so a fresh download does not clear that flag.
                survey.IsLastSyncSuccessful = existingSurvey == null || existingSurvey.IsLastSyncSuccessful;
                if (existingSurvey != null)
                {
                    // Copying the counters keeps the stored counts; without these lines the values
                    // on the downloaded object would replace them.
                    survey.SuccessfulCount = existingSurvey.SuccessfulCount;
                    survey.UnsuccessfulCount = existingSurvey.UnsuccessfulCount;
                    survey.DroppedOutInterviews = existingSurvey.DroppedOutInterviews;
                    survey.TestInterviews = existingSurvey.TestInterviews;
                }
            }

            // Whichever object survey now refers to is saved: the local one when it was found
            // under updateIfExists, otherwise the downloaded one.
            _cmdletInvoker.StoreSurvey(survey);
            // Uses surveyCopy, the downloaded survey, because survey may now be the local one.
            _syncPlugin.NotifyUiDownloadMessage("survey", surveyCopy.SurveyName, true);
        }

        /// <summary>
        /// Queued only for sampling-point surveys. A null or empty MD5 is treated as no PDF, so the
        /// local one is deleted; otherwise the PDF is downloaded and moved into place only when the
        /// download reports true.
        /// </summary>
        private async Task ProcessInstructionsPdfAsync(Survey survey, string surveyId)
        {
            if (!string.IsNullOrEmpty(survey.InstructionsPdfMd5))
            {
                var result = await _cmdletInvoker.DownloadInstructionsPdfAsync(
                    surveyId,
                    survey.InstructionsPdfMd5,
                    survey.InstructionsPdfAccessUrl,
                    CancellationToken).ConfigureAwait(false);

                if (result)
                {
                    _cmdletInvoker.MoveInstructionsPdf(surveyId);
                }
            }
            else
            {
                _cmdletInvoker.DeleteInstructionsPdf(surveyId);
            }
        }

        /// <summary>
        /// Unlike the PDF, nothing is deleted here when the MD5 is empty: the MD5 and URL are
        /// passed on as they are, and the file is moved only when the download reports true.
        /// </summary>
        private async Task ProcessQuickCodeAsync(Survey survey, string surveyId, System.Threading.CancellationToken cancellationToken)
        {
            var result = await _cmdletInvoker.DownloadSurveyQuickCodeAsync(surveyId, survey.QuickCodeMD5, survey.QuickCodeAccessUrl, cancellationToken).ConfigureAwait(false);
            if (result)
            {
                _cmdletInvoker.MoveSurveyQuickCode(surveyId);
            }
        }
    }
}
