/*
 * Uploads a survey's locally stored interview results to the server for a full or a partial sync,
 * then clears local data to match. ExecuteAsync selects results with ShouldUpload, clears raw
 * result records, and may upload captured media first. It then sends the results one at a time
 * through UploadInterviewResultAsync, which marks a result IsSuccessfullySynced only after the
 * server call returns. The finally block acts on the marked results even when a later upload
 * throws: a full sync deletes them and their audit logs and lowers the survey counts, while a
 * partial sync flags them PartialSyncDone. Full sync also clears paradata and media files and
 * resets the survey counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using TordeRia.Nfield.Models;
using InterviewResult = TordeRia.Nfield.Models.InterviewResult;
using SyncType = TordeRia.Nfield.Capi.Interviewing.Service.Client.SyncType;
using JToken = Newtonsoft.Json.Linq.JToken;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UploadSurvey")]
    internal class UploadSurveyCmdlet : CmdletBaseAsync<UploadSurveyParameters>
    {
        private readonly ISurveysClient _surveysClient;
        private readonly Serilog.ILogger _log;
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IRawInterviewResultRepository _rawInterviewResultRepository;
        private readonly ISurveyParaDataRepository _surveyParaDataRepository;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ICapturedMediaFileCleaner _captureMediaFileCleaner;
        private readonly ISurveyCountUpdate _surveyCountUpdate;
        private readonly IActiveInterviewsStorageManager _activeInterviewsStorageManager;
        private readonly ISurveyAuditLogsRepository _surveyAuditLogsRepository;

        public UploadSurveyCmdlet(Serilog.ILogger log, ISurveysClient surveysClient, ISurveysRepository surveysRepository,
            IInterviewResultsRepository interviewResultsRepository, IRawInterviewResultRepository rawInterviewResultRepository,
            ISurveyParaDataRepository surveyParaDataRepository, ICmdletInvoker cmdletInvoker, ICapturedMediaFileCleaner captureMediaFileCleaner,
            ISurveyCountUpdate surveyCountUpdate, IActiveInterviewsStorageManager activeInterviewsStorageManager,
            ISurveyAuditLogsRepository surveyAuditLogsRepository)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(surveysClient, "surveysClient");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(rawInterviewResultRepository, "rawInterviewResultRepository");
            Ensure.ArgumentNotNull(surveyParaDataRepository, "surveyParaDataRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(captureMediaFileCleaner, "captureMediaFileCleaner");
            Ensure.ArgumentNotNull(surveyCountUpdate, "surveyCountUpdate");
            Ensure.ArgumentNotNull(activeInterviewsStorageManager, "activeInterviewsStorageManager");
            Ensure.ArgumentNotNull(surveyAuditLogsRepository, "surveyAuditLogsRepository");

            _log = log.ForContext(GetType());
            _surveysClient = surveysClient;
            _surveysRepository = surveysRepository;
            _interviewResultsRepository = interviewResultsRepository;
            _surveyParaDataRepository = surveyParaDataRepository;
            _cmdletInvoker = cmdletInvoker;
            _rawInterviewResultRepository = rawInterviewResultRepository;
            _captureMediaFileCleaner = captureMediaFileCleaner;
            _surveyCountUpdate = surveyCountUpdate;
            _activeInterviewsStorageManager = activeInterviewsStorageManager;
            _surveyAuditLogsRepository = surveyAuditLogsRepository;
        }

        protected override async Task ExecuteAsync(UploadSurveyParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));


            string surveyId = parameters.SurveyId;
            var syncType = parameters.SyncType;

            _log.WithCustomProperty("surveyId", surveyId).Debug("Uploading survey");

            Survey survey = _surveysRepository.FindSurvey(surveyId);
            // The success flag is saved before any upload starts, and this same value is later
            // passed to UpdateSyncStatusAsync.
            survey.IsLastSyncSuccessful = true;
            _surveysRepository.UpdateSurvey(survey);

            // The filter runs once into a list, so the upload loop and the cleanup in the finally
            // block see the same set.
            var interviewResults = _interviewResultsRepository.FindResultsForSurvey(surveyId)
                .Where(data => ShouldUpload(data, syncType == SyncType.Full))
                .ToList();

            // Raw result records are deleted on every run, even when nothing qualifies for upload.
            _rawInterviewResultRepository.DeleteRecords();

            // With nothing to upload, only a full sync reports its status. A partial sync returns
            // silently, and the survey is not saved a second time.
            if (interviewResults.Count == 0)
            {
                if (syncType == SyncType.Full)
                {
                    await _cmdletInvoker.UpdateSyncStatusAsync(syncType, surveyId, 
                            survey.IsLastSyncSuccessful, CancellationToken).ConfigureAwait(false);
                }

                return;
            }

            _log.WithCustomProperty("surveyId", surveyId)
                .WithCustomProperty("Count", interviewResults.Count)
                .Information("Uploading interviews for survey");

            // Media goes up before the results: always on a full sync, and on a partial sync only
            // when automatic media sync is enabled. The dictionary maps interview id to its
            // intermediate flag, so a duplicate InterviewId would make ToDictionary throw.
            var autoSyncPhotos = survey.Settings.GetSettingValue<bool>(SurveySettingDefinition.MediaFilesAutomaticSynchronization);

            if(syncType == SyncType.Full ||
                (syncType == SyncType.Partial && autoSyncPhotos))
                await _cmdletInvoker.UploadCapturedMediaAsync(surveyId, 
                    interviewResults.ToDictionary(d => d.InterviewId, d => d.IsIntermediate), CancellationToken).ConfigureAwait(false);

            // Results are uploaded one at a time. An exception stops the loop, and results not yet
            // reached stay unmarked, so the cleanup below leaves them for a later sync. The
            // exception then propagates and skips every step after the finally block.
            try
            {
                foreach (var interviewResult in interviewResults)
                {
                    await UploadInterviewResultAsync(interviewResult, syncType, survey.Settings.ToList()).ConfigureAwait(false);
                }
            }
            finally
            {
                // Only results whose upload call completed are deleted or flagged here.
                foreach (var interviewResult in interviewResults.Where(x => x.IsSuccessfullySynced))
                {
                    if (syncType == SyncType.Full)
                    {
                        // This part must stay inside the finally block! 
                        // It cleans up the records which successfully synced and it will avoid uploading the same interview results
                        // on coming sync.
                        _surveyCountUpdate.UpdateSurveyCounts(interviewResult, survey, isIncrement: false);

                        _surveyAuditLogsRepository.DeleteAuditLogsForInterview(surveyId, interviewResult.InterviewId, 
                            deleteOnlyFinalResults: true);

                        _interviewResultsRepository.DeleteResult(interviewResult, deleteOnlyFinalResults: true);
                    }
                    else
                    {
                        // Mark partial sync done if partial sync type.
                        interviewResult.PartialSyncDone = true;
                        // The flag is stored, so ShouldUpload excludes this result from later
                        // partial syncs.
                        _interviewResultsRepository.UpdatePartialSyncDone(interviewResult);
                    }
                }
            }

            _log.Debug("Starting database cleanup of interview data");

            //clear stats and paradata
            if (syncType == SyncType.Full)
            {
                _surveyParaDataRepository.DeleteAllParaDataForSurvey(surveyId);
                _interviewResultsRepository.MarkAsUnmodified(surveyId);

                _captureMediaFileCleaner.CleanAll(surveyId);
            }

            // Status is reported for both sync types once uploads and cleanup are done.
            await _cmdletInvoker.UpdateSyncStatusAsync(syncType, surveyId, 
                    survey.IsLastSyncSuccessful, CancellationToken).ConfigureAwait(false);

            _log.Debug("Finished database cleanup of interview data");

            if (syncType == SyncType.Full)
            {
                // The counters are reset only on a full sync, but the survey is saved in both
                // cases.
                survey.SuccessfulCount = 0;
                survey.UnsuccessfulCount = 0;
                survey.TestInterviews = 0;
                survey.DroppedOutInterviews = 0;
            }

            _surveysRepository.UpdateSurvey(survey);

            _log.WithCustomProperty("surveyId", surveyId)
                .Information("Successfully uploaded survey", surveyId);
        }

        /// <summary>
        /// A full sync takes every modified result. A partial sync takes a result only if it is not
        /// in an active interview, has not been partially synced yet, and stopped with reason
        /// StoppedByInterviewer. Virtual, so a subclass can change the selection.
        /// </summary>
        public virtual bool ShouldUpload(InterviewResult interviewResult, bool fullSync)
        {
            if (fullSync)
                return interviewResult.IsModified;

            // For partial sync, get the results that are not in process, hasn't been 
            // synchronized and are closed by interviewer.
            return !_activeInterviewsStorageManager.Contains(interviewResult.SurveyId, interviewResult.InterviewId) &&
                   !interviewResult.PartialSyncDone && interviewResult.Reason == (int)SystemResponseCode.StoppedByInterviewer;
        }

        private async Task UploadInterviewResultAsync(InterviewResult interviewResult, SyncType syncType, 
            IReadOnlyCollection<TordeRia.Nfield.Capi.Interviewing.Service.Client.SurveySettingModel> surveySettings)
        {
            var autoSyncParaData = surveySettings.GetSettingValue<bool>(SurveySettingDefinition.ParadataAndClosedAnswersAutomaticSynchronization);
            var autoSyncOpenAndFlaggedQuestions = surveySettings.GetSettingValue<bool>(SurveySettingDefinition.OpenAnswersAutomaticSynchronization);

            var isFullSync = syncType == SyncType.Full;
            // Both flags stay false on a full sync. On a partial sync each one depends on its own
            // setting and on the result not yet being partially synced. includeParaData and
            // shouldIncludeParadata always hold the same value.
            var syncOpenAndFlagged = syncType == SyncType.Partial && autoSyncOpenAndFlaggedQuestions && !interviewResult.PartialSyncDone;
            var shouldIncludeParadata = syncType == SyncType.Partial && autoSyncParaData && !interviewResult.PartialSyncDone;
            var includeParaData = shouldIncludeParadata;
            // A new id for each upload, sent with the "N" format as 32 hex digits without hyphens.
            var uploadGuid = Guid.NewGuid();

            var nfieldInterview = _cmdletInvoker.CreateInterviewData(interviewResult, isFullSync, includeParaData, 
                shouldIncludeParadata, syncOpenAndFlagged);

            var jToUpload = (JToken)nfieldInterview;

            // The data is converted through JToken into the service client's InterviewResult type.
            // If CreateInterviewData gives null, a null entry is sent in the list.
            var interviewResultToUpload = jToUpload?.ToObject<TordeRia.Nfield.Capi.Interviewing.Service.Client.InterviewResult>();

            (await _surveysClient.SignedDataAsync(uploadGuid.ToString("N"), interviewResult.SurveyId,
                new List<TordeRia.Nfield.Capi.Interviewing.Service.Client.InterviewResult> { interviewResultToUpload }, 
                CancellationToken).ConfigureAwait(false))?.Dispose();

            // Set only after SignedDataAsync returns without throwing, and any response it returns
            // has already been disposed.
            interviewResult.IsSuccessfullySynced = true;
        }
    }
}
