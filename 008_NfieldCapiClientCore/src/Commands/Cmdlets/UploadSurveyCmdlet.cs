/*
 * Posts a survey's stored interview results through the client session, then tidies local data,
 * with steps that differ when the sync type is FullSync. Execute picks results with ShouldUpload,
 * deletes raw result records, sends captured media first on full sync, and posts each result
 * through UploadInterviewResult. A finally block then handles every result marked as synced: full
 * sync counts and deletes it, while other sync types flag it as partially synced. Afterwards it
 * clears para data and the modified flags (full sync only), cleans captured media, reports the
 * sync status and saves the survey.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using System.Linq;

    using Newtonsoft.Json.Linq;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Communication;
    using Nfield.Capi.Client.Core.Media;
    using Nfield.Capi.Client.Core.Repositories;
    using Nfield.Capi.Client.Core.Utilities;

    using Serilog;

    using TordeRia;
    using TordeRia.Logging;
    using TordeRia.Nfield;
    using TordeRia.Nfield.Models;

    [CmdletDefinition("UploadSurvey")]
    internal class UploadSurveyCmdlet : CmdletBase<UploadSurveyParameters>
    {
        private readonly IClientSession _clientSession;
        private readonly ILogger _log;
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IRawInterviewResultRepository _rawInterviewResultRepository;
        private readonly ISurveyParaDataRepository _surveyParaDataRepository;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ICapturedMediaFileCleaner _captureMediaFileCleaner;
        private readonly ISurveyCountUpdate _surveyCountUpdate;
        private readonly IActiveInterviewsStorageManager _activeInterviewsStorageManager;

        public UploadSurveyCmdlet(ILogger log, IClientSessionProvider clientSessionProvider, ISurveysRepository surveysRepository, IInterviewResultsRepository interviewResultsRepository, IRawInterviewResultRepository rawInterviewResultRepository, ISurveyParaDataRepository surveyParaDataRepository, ICmdletInvoker cmdletInvoker, ICapturedMediaFileCleaner captureMediaFileCleaner, ISurveyCountUpdate surveyCountUpdate, IActiveInterviewsStorageManager activeInterviewsStorageManager)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(rawInterviewResultRepository, "rawInterviewResultRepository");
            Ensure.ArgumentNotNull(surveyParaDataRepository, "surveyParaDataRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(captureMediaFileCleaner, "captureMediaFileCleaner");
            Ensure.ArgumentNotNull(surveyCountUpdate, "surveyCountUpdate");
            Ensure.ArgumentNotNull(activeInterviewsStorageManager, "activeInterviewsStorageManager");

            this._log = log.ForContext(this.GetType());
            // The client session is read from the provider once here and reused for every upload
            // made by this instance.
            this._clientSession = clientSessionProvider.CurrentSession;
            this._surveysRepository = surveysRepository;
            this._interviewResultsRepository = interviewResultsRepository;
            this._surveyParaDataRepository = surveyParaDataRepository;
            this._cmdletInvoker = cmdletInvoker;
            this._rawInterviewResultRepository = rawInterviewResultRepository;
            this._captureMediaFileCleaner = captureMediaFileCleaner;
            this._surveyCountUpdate = surveyCountUpdate;
            this._activeInterviewsStorageManager = activeInterviewsStorageManager;
        }

        protected override void Execute(UploadSurveyParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            var surveyId = parameters.SurveyId;
            var syncType = parameters.SyncType;
            this._log.WithCustomProperty("SurveyId", surveyId).Debug("Uploading survey");

            var survey = this._surveysRepository.FindSurvey(surveyId);
            // The survey is flagged and saved as successfully synced before any upload starts; the
            // same flag is passed to UpdateSyncStatus later.
            survey.IsLastSyncSuccessful = true;
            this._surveysRepository.UpdateSurvey(survey);

            var allInterviewsToUpload = this._interviewResultsRepository.FindResultsForSurvey(surveyId)
                .Where(data => ShouldUpload(data, syncType == SyncType.FullSync)).ToList();

            // No need to check if there are any question metadata updates after this point
            this._rawInterviewResultRepository.DeleteRecords();

            // With nothing to upload, only a full sync reports its status; other sync types return
            // without reporting, and either way the survey counters are left untouched.
            if (allInterviewsToUpload.Count == 0)
            {
                if (syncType == SyncType.FullSync)
                {
                    _cmdletInvoker.UpdateSyncStatus(syncType, surveyId, survey.IsLastSyncSuccessful);
                }

                return;
            }

            this._log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("Count", allInterviewsToUpload.Count)
                .Verbose("Uploading interviews for survey");

            if (syncType == SyncType.FullSync)
            {
                // Media goes up before the results, keyed by interview id with each result's
                // IsIntermediate flag; ToDictionary throws if two results share an interview id.
                this._cmdletInvoker.UploadCapturedMedia(surveyId, allInterviewsToUpload.ToDictionary(d => d.InterviewId, d => d.IsIntermediate));
            }

            try
            {
                foreach (var interviewResult in allInterviewsToUpload)
                {
                    this.UploadInterviewResult(interviewResult, syncType);
                }
            }
            finally
            {
                // This runs even if an upload throws, so results already posted are still
                // recorded. On full sync their counts are added and the result is deleted;
                // otherwise PartialSyncDone is set and saved. The exception then propagates, and
                // the cleanup and status steps below are skipped.
                foreach (
                    var successfulInterviewResult in allInterviewsToUpload.Where(x => x.IsSuccessfullySynced).ToList())
                {
                    if (syncType == SyncType.FullSync)
                    {
                        this._surveyCountUpdate.UpdateSurveyCounts(successfulInterviewResult, survey, false);
                        this._interviewResultsRepository.DeleteResult(successfulInterviewResult, true);
                    }
                    else
                    {
                        successfulInterviewResult.PartialSyncDone = true;
                        this._interviewResultsRepository.UpdateResult(successfulInterviewResult);
                    }
                }
            }

            this._log.Debug("Starting database cleanup of interview data");
            // Para data is deleted and results marked unmodified only after a full sync; other
            // sync types leave both in place.
            if (syncType == SyncType.FullSync)
            {
                this._surveyParaDataRepository.DeleteAllParaDataForSurvey(surveyId);
                this._interviewResultsRepository.MarkAsUnmodified(surveyId);
            }

            // Captured media files for the survey are cleaned whatever the sync type.
            this._captureMediaFileCleaner.CleanAll(surveyId);

            this._cmdletInvoker.UpdateSyncStatus(syncType, surveyId, survey.IsLastSyncSuccessful);
            this._log.Debug("Finished database cleanup of interview data");

            // Counters are reset only on full sync, after the deleted results have been counted by
            // UpdateSurveyCounts; the survey is saved in every case.
            if (syncType == SyncType.FullSync)
            {
                survey.SuccessfulCount = 0;
                survey.UnsuccessfulCount = 0;
                survey.TestInterviews = 0;
                survey.DroppedOutInterviews = 0;
            }

            this._surveysRepository.UpdateSurvey(survey);
            this._log.WithCustomProperty("SurveyId", surveyId).Verbose("Successfully uploaded survey", surveyId);
        }

        private JObject CreateInterviewData(
            InterviewResult interviewData,
            bool uploadAllData,
            bool includeParaData,
            bool includeClosedAnswerData)
        {
            return this._cmdletInvoker.CreateInterviewData(interviewData, uploadAllData, includeParaData, includeClosedAnswerData);
        }

        /// <summary>
        /// On full sync any modified result qualifies. Otherwise a result qualifies only if it is
        /// not an active interview, has not been partially synced yet and its Reason equals 18.
        /// </summary>
        public virtual bool ShouldUpload(InterviewResult interviewResult, bool fullSync)
        {
            if (fullSync)
                return interviewResult.IsModified;
            return
                !this._activeInterviewsStorageManager.Contains(interviewResult.SurveyId, interviewResult.InterviewId) &&
                !interviewResult.PartialSyncDone && interviewResult.Reason == 18;
        }

        private void UploadInterviewResult(InterviewResult interviewResult, SyncType syncType)
        {
            // Flag trace: full sync calls CreateInterviewData(result, true, false, false), while
            // partial sync of a result not yet partially synced calls it with (result, false,
            // true, true). The local uploadAllData therefore feeds both the para data and the
            // closed answer data flags.
            bool fullSync = syncType == SyncType.FullSync;
            bool partialSync = syncType == SyncType.PartialSync;
            bool uploadAllData = partialSync && !interviewResult.PartialSyncDone;
            var includeInterviewPara = uploadAllData;
            Guid guidValue = Guid.NewGuid();
            // Each post gets a fresh request id: a new Guid in 'N' format, which is 32 hex digits
            // with no hyphens.
            string urlParameters = "Surveys/SignedData?requestId={0}".FormatInvariant(guidValue.ToString("N"));
            var interviewDatumsArray = new JArray { this.CreateInterviewData(interviewResult, fullSync, includeInterviewPara, uploadAllData) };

            this._clientSession.PostAsJson(urlParameters, interviewDatumsArray, true);
            // The result is marked synced only after PostAsJson returns without throwing; the
            // finally block in Execute relies on this flag.
            interviewResult.IsSuccessfullySynced = true;
        }
    }
}
