/*
 * Runs one sync session against the server and reports its outcome through abstract hooks that
 * subclasses implement. InternalExecuteAsync stores the sync type, survey id, sampling point id
 * and initial-log-on flag in fields, and the upload, size and survey helpers read those fields, so
 * they only give meaningful results after a run has started. A run stops auto-sync, signs in and
 * measures the upload size. It uploads logs and the database in parallel, then either refreshes
 * the single survey or performs a full template and survey sync. Failures are mapped to a
 * SyncResultCode, and the finally block records history, picks the reboot, success or failure
 * path, and signs out.
 */
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Threading;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Subclasses provide the UI-facing hooks; ConfigureSyncPlugin must assign SyncPlugin, because
    /// the run calls SyncPlugin members right after it without any null check.
    /// </summary>
    public abstract class SyncBase : CommandBaseAsync<SyncCommandParameter>
    {
        /// <summary>
        /// Static, so every sync command instance shares it: concurrent invalidations are
        /// serialized, and the removal of a user and the reset of the current user happen as one
        /// step.
        /// </summary>
        private static readonly object InvalidateLocalUserLock = new object();

        private readonly ISettingsManager _settingsManager;
        private readonly IStateManager _stateManager;
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IAutoSyncService _autoSyncService;
        private readonly IInterviewServiceManager _interviewServiceManager;
        private readonly IParallelHandler _parallelHandler;
        private readonly IEnvironmentInfo _environmentInfo;
        private readonly IFeatureToggleService _featureToggleService;
        /// <summary>
        /// Set to true by UploadSurveyAsync when any survey upload fails; its negation is passed to
        /// UpdateSyncStatusAsync as the overall success flag.
        /// </summary>
        private bool _hasError = false;
        /// <summary>
        /// Started at the top of each run and stopped in the finally block on every path, so
        /// SyncTimeInSeconds freezes at the duration of the last run.
        /// </summary>
        private Stopwatch _syncTime;
        /// <summary>
        /// These four per-run values are assigned at the start of InternalExecuteAsync and read by
        /// the helper methods below instead of being passed as parameters.
        /// </summary>
        private SyncType _syncType;
        private string _surveyId;
        private string _samplingPointId;

        /// <summary>
        /// When true, a failed run cancels the linked token and removes the local user instead of
        /// restarting auto-sync; it starts equal to the initial-log-on flag and becomes true on an
        /// AuthenticationException.
        /// </summary>
        protected bool OnErrorForceUserServerSingIn { get; private set; }
        /// <summary>
        /// Both sizes are byte counts multiplied by 0.000001, so 2,500,000 bytes is reported as
        /// 2.5.
        /// </summary>
        protected double UploadedSizeInMbs { get; private set; }
        protected double DownloadedSizeInMbs { get; private set; }
        /// <summary>
        /// Reads 0 before any run, because the stopwatch is only created inside
        /// InternalExecuteAsync.
        /// </summary>
        protected double SyncTimeInSeconds => _syncTime?.Elapsed.TotalSeconds ?? 0;
        /// <summary>
        /// Holds the exception that ended the last run, or null after a successful one; it is
        /// cleared at the start of each run.
        /// </summary>
        protected Exception StoredException { get; private set; }

        protected ILogger Log { get; }
        protected IEnvironmentFuncs EnvironmentFuncs { get; }
        protected IDeviceInformation DeviceInformation { get; }
        protected ICurrentUser CurrentUser { get; }
        /// <summary>
        /// Assigned by the subclass in ConfigureSyncPlugin, which each run calls before it first
        /// uses this.
        /// </summary>
        internal ISyncPlugin SyncPlugin { get; set; }
        internal bool _isInitialLogOn;

        /// <summary>
        /// These hooks are called only from the finally block of InternalExecuteAsync, after the
        /// sync history has been saved.
        /// </summary>
        protected abstract void SyncingSuccess();
        protected abstract void SyncingError(SyncResultCode syncResultCode);
        protected abstract void UnassignedFromSurvey();
        protected internal abstract void AppRebootNeeded();
        protected internal abstract void ConfigureSyncPlugin();

        protected SyncBase(
            ILogger log,
            ISettingsManager settingsManager,
            ISurveysRepository surveysRepository,
            IInterviewResultsRepository interviewResultsRepository,
            IUsersRepository usersRepository,
            ICmdletInvoker cmdletInvoker,
            IStateManager stateManager,
            IAutoSyncService autoSyncService,
            IEnvironmentFuncs environmentFuncs,
            IInterviewServiceManager interviewServiceManager,
            IEnvironmentInfo environmentInfo,
            IParallelHandler parallelHandler,
            IDeviceInformation deviceInformation,
            ICurrentUser currentUser,
            IFeatureToggleService featureToggleService)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(autoSyncService, nameof(autoSyncService));
            Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));
            Ensure.ArgumentNotNull(interviewServiceManager, nameof(interviewServiceManager));
            Ensure.ArgumentNotNull(environmentInfo, nameof(environmentInfo));
            Ensure.ArgumentNotNull(parallelHandler, nameof(parallelHandler));
            Ensure.ArgumentNotNull(deviceInformation, nameof(deviceInformation));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(surveysRepository, nameof(surveysRepository));
            Ensure.ArgumentNotNull(interviewResultsRepository, nameof(interviewResultsRepository));
            Ensure.ArgumentNotNull(usersRepository, nameof(usersRepository));
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(featureToggleService, nameof(featureToggleService));

            // Tags every log entry with the concrete subclass type rather than SyncBase.
            Log = log.ForContext(GetType());

            _settingsManager = settingsManager;
            _surveysRepository = surveysRepository;
            _interviewResultsRepository = interviewResultsRepository;
            _usersRepository = usersRepository;
            _cmdletInvoker = cmdletInvoker;
            _stateManager = stateManager;
            _autoSyncService = autoSyncService;
            EnvironmentFuncs = environmentFuncs;
            _interviewServiceManager = interviewServiceManager;
            _environmentInfo = environmentInfo;
            _parallelHandler = parallelHandler;
            DeviceInformation = deviceInformation;
            CurrentUser = currentUser;
            _featureToggleService = featureToggleService;
        }

        /// <summary>
        /// Overridable entry point; the default just runs the shared flow.
        /// </summary>
        protected internal virtual async Task ExecuteAsync(
            SyncType syncType,
            bool isInitialLogOn,
            string surveyId,
            string samplingPointId,
            CancellationToken cancellationToken)
        {
            await InternalExecuteAsync(syncType, isInitialLogOn, surveyId, samplingPointId, cancellationToken).ConfigureAwait(false);
        }

        internal async Task InternalExecuteAsync(
            SyncType syncType,
            bool isInitialLogOn,
            string surveyId,
            string samplingPointId,
            CancellationToken cancellationToken)
        {
            // Started before configuration and sign-in, so the reported sync time covers the whole
            // run, sign-in included.
            _syncTime = Stopwatch.StartNew();
            var syncResultCode = SyncResultCode.UnknownError;
            ConfigureSyncPlugin();
            // Only FullSyncAsync replaces this value, so single-survey runs and runs that fail
            // before the full sync keep the initial status.
            var needsReboot = new SyncTemplatesStatus();
            var successState = false;
            var unAssignedFromSurvey = false;
            _isInitialLogOn = isInitialLogOn;
            _surveyId = surveyId;
            _samplingPointId = samplingPointId;
            _syncType = syncType;

            // A failure during initial log-on should send the user back to server sign-in, so the
            // flag starts from isInitialLogOn.
            OnErrorForceUserServerSingIn = _isInitialLogOn;

            // The linked source is cancelled when either the caller's token or the global sync
            // cancellation token fires; the failure path also cancels it directly.
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, SyncCancellationToken.CancellationSyncToken))
            {
                try
                {
                    StoredException = null;
                    _stateManager.OnTransitioning();
                    SyncPlugin.NotifyUiSyncStarted();

                    // Auto-sync is stopped and awaited synchronously before sign-in, so it cannot
                    // run alongside this session; the finally block restarts it on most paths.
                    _autoSyncService.Stop().Wait(linkedCts.Token);
                    await _cmdletInvoker.SyncSignInAsync(linkedCts.Token).ConfigureAwait(false);

                    // Measured after sign-in; DetermineUploadFileSize also pushes the byte count
                    // to the UI unless this is a Refresh.
                    UploadedSizeInMbs = Convert.ToDouble(DetermineUploadFileSize()) * 0.000001;

                    string signinProperties = LogHelper.GetSigninProperties(CurrentUser.DomainId, CurrentUser.InterviewerId, CurrentUser.UserName, CurrentUser.DomainName);
                    Log.Information($"SignIn Info: {{{signinProperties}}}");

                    // Each delegate decides for itself whether it does any work: logs go up only
                    // on Full, and the database goes up unless this is a Refresh and only while
                    // the SyncDb setting is on.
                    List<Func<Task>> tasksToStart = new List<Func<Task>>
                    {
                        async () => { await UploadLogsWhenNeededAsync(linkedCts.Token).ConfigureAwait(false); },
                        async () => { await UploadDatabaseWhenNeededAsync(linkedCts.Token).ConfigureAwait(false); }
                    };

                    try
                    {
                        await _parallelHandler.ExecuteAsync(tasksToStart, linkedCts.Token).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // If the parallel handler wraps the failure, the inner exception is
                        // rethrown with its original stack trace, so the typed catch clauses below
                        // match on the real type, such as AuthenticationException.
                        if (ex.InnerException != null)
                        {
                            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                        }

                        throw;
                    }

                    long downloadFileSize;

                    // A non-empty survey id selects the single-survey path; otherwise a full sync
                    // runs and can report that a reboot is needed.
                    if (!string.IsNullOrEmpty(_surveyId))
                    {
                        (unAssignedFromSurvey, downloadFileSize) = await SurveySyncAsync(linkedCts.Token).ConfigureAwait(false);

                        DownloadedSizeInMbs = Convert.ToDouble(downloadFileSize) * 0.000001;
                    }
                    else
                    {
                        (needsReboot, downloadFileSize) = await FullSyncAsync(linkedCts.Token).ConfigureAwait(false);

                        // Blocks the current thread for one second after the full sync finishes.
                        Thread.Sleep(1000);

                        DownloadedSizeInMbs = Convert.ToDouble(downloadFileSize) * 0.000001;
                    }

                    Log.Information("Finished uploading surveys");
                    // Reached only when every step above completed; the finally block branches on
                    // this flag.
                    successState = true;
                }
                catch (AuthenticationException ex)
                {
                    // Besides mapping the result code, this forces a return to server sign-in in
                    // the finally block.
                    syncResultCode = HandleErrorMessage(ex);
                    Log.Error(ex, syncResultCode.ToString());
                    OnErrorForceUserServerSingIn = true;
                    StoredException = ex;
                }
                catch (CapiSyncFailedException ex)
                {
                    // When the inner failure is a task cancellation and the user requested it
                    // through the global token, the run only logs it and stores the exception;
                    // syncResultCode stays UnknownError.
                    if (ex.InnerException is TaskCanceledException)
                    {
                        if (SyncCancellationToken.CancellationSyncToken.IsCancellationRequested)
                        {
                            Log.Information($"Cancelling per user request.");
                        }
                        else if (ex.InnerException != null)
                        {
                            // Any exception thrown from inside a catch clause leaves this try
                            // statement, not just this clause: later catch clauses do not see it,
                            // the finally block still runs, and then it propagates to the caller.
                            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                        }
                    }
                    else if (ex.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                    else
                    {
                        throw;
                    }
                    // Only the user-cancellation branch reaches this line, because every other
                    // branch above throws.
                    StoredException = ex;
                }
                catch (Exception ex)
                {
                    // Any other failure is mapped to a result code and stored, not rethrown, so
                    // the caller sees normal completion.
                    syncResultCode = HandleErrorMessage(ex);
                    Log.Error(ex, syncResultCode.ToString());
                    StoredException = ex;
                }
                finally
                {
                    // History is saved on every path: OK on success, otherwise the mapped code
                    // (UnknownError when no code was set).
                    _cmdletInvoker.SaveSyncHistory(_surveyId, successState ? SyncResultCode.OK : syncResultCode, _syncType);

                    // The reboot path calls the success or error hook and then AppRebootNeeded; it
                    // changes no page state, does not restart auto-sync and does not sign out.
                    if (needsReboot.AppRebootNeeded)
                    {
                        if (successState)
                        {
                            _syncTime.Stop();
                            SyncingSuccess();
                        }
                        else
                        {
                            SyncingError(syncResultCode);
                        }
                        AppRebootNeeded();
                    }
                    else
                    {
                        if (successState)
                        {
                            // Order on success: finish UI, stop timer, success hook, optional
                            // unassigned hook, default pages, clear the queue on Full, restart
                            // auto-sync, then clear this interviewer's blocked entries.
                            SyncPlugin.NotifyUiSyncFinished();
                            _syncTime.Stop();
                            SyncingSuccess();
                            if (unAssignedFromSurvey)
                            {
                                UnassignedFromSurvey();
                            }
                            _stateManager.OnDefault();
                            if (_syncType == SyncType.Full)
                            {
                                _autoSyncService.ClearQueue();
                            }
                            _autoSyncService.Start(linkedCts.Token);
                            ResetBlockedSurveysAndSamplingPoints(CurrentUser.InterviewerId);
                        }
                        else
                        {
                            _stateManager.OnDisallowedPages();
                            SyncingError(syncResultCode);
                            // Cancelling the linked source stops any work still observing its
                            // token without cancelling the caller's or the global token; the local
                            // user is then removed so the next sign-in must go to the server.
                            if (OnErrorForceUserServerSingIn)
                            {
                                linkedCts.Cancel();
                                InvalidateLocalUser();
                            }

                            if (_syncType == SyncType.Full)
                            {
                                _autoSyncService.ClearQueue();
                            }

                            // Auto-sync is restarted only when the user stays signed in locally.
                            if (!OnErrorForceUserServerSingIn)
                            {
                                _autoSyncService.Start(linkedCts.Token);
                            }
                        }

                        _cmdletInvoker.SyncSignOut();
                    }

                    // Guards every path, including the failure and reboot-failure branches that
                    // never stop the timer themselves.
                    if (_syncTime.IsRunning)
                    {
                        _syncTime.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the stored user for the current DomainId and resets the current user; it does
        /// nothing when there is no current user or its DomainId is empty.
        /// </summary>
        protected void InvalidateLocalUser()
        {
            lock(InvalidateLocalUserLock)
            {
                if (!string.IsNullOrEmpty(CurrentUser?.DomainId))
                {
                    _usersRepository.RemoveUser(CurrentUser.DomainId);
                    CurrentUser?.Reset();
                }
            }
        }

        /// <summary>
        /// Log upload is part of Full syncs only; the other sync types return without uploading.
        /// </summary>
        protected async Task UploadLogsWhenNeededAsync(CancellationToken cancellationToken)
        {
            if (_syncType == SyncType.Full)
            {
                await _cmdletInvoker.UploadLogsAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The database is uploaded on any sync type except Refresh, and only while the SyncDb
        /// setting is on.
        /// </summary>
        protected async Task UploadDatabaseWhenNeededAsync(CancellationToken cancellationToken)
        {
            if (_syncType != SyncType.Refresh && _settingsManager.GetBool(SettingKey.SyncDb))
            {
                SyncPlugin.NotifyUiUploadMessage("database", null, false);
                await _cmdletInvoker.UploadDatabaseAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// For example, a Full sync with 1,000,000 bytes of logs and 4,000,000 bytes from
        /// GetUploadFileSize returns 5,000,000; a Refresh counts no logs and sends no size
        /// notification.
        /// </summary>
        protected long DetermineUploadFileSize()
        {
            long fileSize = _syncType == SyncType.Full ?
                _cmdletInvoker.GetFileSizeOfLogs() :
                0;

            fileSize += GetUploadFileSize(_surveyId, _syncType == SyncType.Full);

            if (_syncType != SyncType.Refresh)
            {
                SyncPlugin.NotifyUiUploadSize(fileSize);
            }

            return fileSize;
        }

        /// <summary>
        /// Per-survey upload size is its closed and open answer data plus captured media still
        /// waiting to be uploaded.
        /// </summary>
        protected long DetermineUploadFileSize(Survey survey)
        {
            Ensure.ArgumentNotNull(survey, nameof(survey));
            return _interviewResultsRepository.GetSizeOfClosedAndOpenAnswerData(survey.SurveyId) +
                _cmdletInvoker.GetSizeOfCapturedMediaToUpload(survey.SurveyId);
        }

        /// <summary>
        /// An empty sampling point id downloads counts for the whole survey; otherwise only that
        /// sampling point's counts are fetched. Callers treat false as the interviewer no longer
        /// being assigned to the survey.
        /// </summary>
        protected async Task<bool> RefreshCountsAsync(string surveyId, string samplingPointId, CancellationToken cancellationToken)
        {
            bool downloaded;
            if (string.IsNullOrEmpty(samplingPointId))
            {
                downloaded = await _cmdletInvoker.DownloadSurveyCountsAsync(surveyId, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                downloaded = await _cmdletInvoker.DownloadSamplingPointCountsAsync(surveyId, samplingPointId, cancellationToken).ConfigureAwait(false);
            }

            return downloaded;
        }

        /// <summary>
        /// Refresh path: the survey is uploaded as a Refresh first. When counts cannot be
        /// downloaded, it is uploaded again as Full before false is returned.
        /// </summary>
        protected async Task<bool> RefreshSurveyCountsAsync(string surveyId, string samplingPointId, CancellationToken cancellationToken)
        {
            Survey survey = _surveysRepository.FindSurvey(surveyId);
            await UploadSurveyAsync(survey, false, cancellationToken).ConfigureAwait(false);
            var downloaded = await RefreshCountsAsync(surveyId, samplingPointId, cancellationToken).ConfigureAwait(false);

            if (!downloaded)
            {
                Log.WithCustomProperty("surveyId", surveyId).Warning("Uploading survey that interviewer is no longer assigned to");
                await UploadSurveyAsync(survey, true, cancellationToken).ConfigureAwait(false);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Full single-survey path: upload as Full, size the survey's media plus templates, check
        /// free space, then download counts, and sync the survey content only when the counts
        /// arrive.
        /// </summary>
        protected async Task<(bool downloaded, long downloadFileSize)> RefreshSurveyAsync(string surveyId, string samplingPointId, CancellationToken cancellationToken)
        {
            Survey survey = _surveysRepository.FindSurvey(surveyId);
            await UploadSurveyAsync(survey, true, cancellationToken).ConfigureAwait(false);
            var surveysMediaFiles = await _cmdletInvoker.DetermineSurveysMediaDownloadFilesAsync(surveyId, cancellationToken).ConfigureAwait(false);
            var surveysMediaFilesList = surveysMediaFiles.ToList();

            // The size comes from the server's copy of this survey plus its media files, to which
            // the template download size is added.
            var downloadFileSize = await GetSurveyListSizeAsync(surveyId, surveysMediaFilesList, cancellationToken).ConfigureAwait(false);

            downloadFileSize += await _cmdletInvoker.DetermineTemplateDownloadSizeAsync(cancellationToken).ConfigureAwait(false);

            // The download must fit strictly under the free space; an exception here is mapped to
            // NotEnoughSpace by HandleErrorMessage.
            if (!EnsureStorageSpace(downloadFileSize))
            {
                throw new DiskFullException(EnvironmentFuncs.GetResourceString("not-enough-storage-on-device"));
            }

            Log.WithCustomProperty("SurveyId", survey.SurveyId).WithCustomProperty("downloadFileSize", downloadFileSize).Information("Refreshing survey");

            SyncPlugin.NotifyUiDownloadSize(downloadFileSize);

            var downloaded = await RefreshCountsAsync(surveyId, samplingPointId, cancellationToken).ConfigureAwait(false);

            if (!downloaded)
            {
                // Returning before SyncSurveyAsync leaves the survey content untouched;
                // SurveySyncAsync then deletes it.
                return (false, downloadFileSize);
            }

            // The match ignores case and may find nothing, in which case null is passed on to
            // SyncSurveyAsync.
            SurveyMediaFiles surveyMediaFile = surveysMediaFilesList.FirstOrDefault(x => x.SurveyId.Equals(surveyId, StringComparison.OrdinalIgnoreCase));
            await _cmdletInvoker.SyncSurveyAsync(surveyMediaFile, true, cancellationToken).ConfigureAwait(false);
            return (true, downloadFileSize);
        }

        /// <summary>
        /// Returns whether the survey was removed because the interviewer lost the assignment, plus
        /// the download byte count, which stays 0 on Refresh.
        /// </summary>
        protected async Task<(bool unAssignedFromSurvey, long downloadFileSize)> SurveySyncAsync(CancellationToken cancellationToken)
        {
            long downloadFileSize = 0;
            var downloaded = false;
            var unAssignedFromSurvey = false;

            SyncPlugin.NotifyUiUploadMessage("survey", null, false);

            // For any sync type other than Full or Refresh, downloaded stays false, so the survey
            // is deleted below.
            switch (_syncType)
            {
                case SyncType.Full:
                    (downloaded, downloadFileSize) = await RefreshSurveyAsync(_surveyId, _samplingPointId, cancellationToken).ConfigureAwait(false);
                    break;

                case SyncType.Refresh:
                    downloaded = await RefreshSurveyCountsAsync(_surveyId, _samplingPointId, cancellationToken).ConfigureAwait(false);
                    break;
            }

            if (!downloaded)
            {
                Log.WithCustomProperty("_surveyId", _surveyId).Warning("Interviewer not assigned to survey, deleting survey.");
                await _cmdletInvoker.DeleteSurveyAsync(_surveyId, true, cancellationToken).ConfigureAwait(false);
                unAssignedFromSurvey = true;
            }

            // Sync status is always reported as Refresh here, with success meaning that no survey
            // upload set _hasError.
            await _cmdletInvoker.UpdateSyncStatusAsync(SyncType.Refresh, !_hasError, cancellationToken).ConfigureAwait(false);

            return (unAssignedFromSurvey, downloadFileSize);
        }

        /// <summary>
        /// Uploading surveys and preparing the download run together through the parallel handler.
        /// Then the method sizes and checks the download, updates features and templates, and syncs
        /// response codes, surveys and the interviews cache in that order.
        /// </summary>
        protected async Task<(SyncTemplatesStatus templatesStatus, long downloadFileSize)> FullSyncAsync(CancellationToken cancellationToken)
        {
            SyncPlugin.NotifyUiUploadMessage("log files", string.Empty, false);

            // The second delegate replaces this captured variable, so the code after the parallel
            // step reads the prepared data.
            DownloadData downloadData = new DownloadData();

            var tasksToStart = new List<Func<Task>>
            {
                async () => { await SyncUploadSurveysAsync(cancellationToken).ConfigureAwait(false); },
                async () => { downloadData = await _cmdletInvoker.PrepareDownloadAsync(_isInitialLogOn, cancellationToken).ConfigureAwait(false); }
            };

            try
            {
                await _parallelHandler.ExecuteAsync(tasksToStart, 2, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Same unwrapping as in InternalExecuteAsync, so the typed catch clauses there see
                // the real failure.
                if (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
                throw;
            }

            if (_isInitialLogOn)
            {
                // On initial log-on, the survey list is replaced by the media download files for
                // every survey, which is what a null survey id requests.
                downloadData.SurveysList = await _cmdletInvoker.DetermineSurveysMediaDownloadFilesAsync(null, cancellationToken).ConfigureAwait(false);
            }

            var downloadFileSize = await GetSurveyListSizeAsync(null, downloadData.SurveysList?.ToList(), cancellationToken).ConfigureAwait(false);

            downloadFileSize += downloadData.TemplateSize;

            // The check covers the surveys' size plus the template size reported by the prepared
            // download data.
            if (!EnsureStorageSpace(downloadFileSize))
            {
                throw new DiskFullException(EnvironmentFuncs.GetResourceString("not-enough-storage-on-device"));
            }

            SyncPlugin.NotifyUiDownloadSize(downloadFileSize);

            var templateFeaturesUpdated = await _cmdletInvoker.UpdateEnabledFeaturesAsync(cancellationToken).ConfigureAwait(false);

            SyncTemplatesStatus templatesStatus = await _cmdletInvoker.SyncTemplatesAsync(downloadData, cancellationToken).ConfigureAwait(false);

            // The interview service is reloaded and the web cache cleared when the enabled
            // features changed or the template sync asks for a service reboot.
            if (templateFeaturesUpdated || templatesStatus.ServiceRebootNeeded)
            {
                _interviewServiceManager.ReloadService();
                EnvironmentFuncs.ClearWebCache();
            }

            await _cmdletInvoker.DownloadResponseCodesAsync(CurrentUser.DomainId, cancellationToken).ConfigureAwait(false);

            await _cmdletInvoker.SyncSurveysAsync(downloadData.SurveysList, cancellationToken).ConfigureAwait(false);

            // Re-initializes the interviews cache that SyncUploadSurveysAsync stopped, so it must
            // stay after the survey sync.
            await _cmdletInvoker.InitializeInterviewsCacheAsync(cancellationToken).ConfigureAwait(false);

            return (templatesStatus, downloadFileSize);
        }

        /// <summary>
        /// Uploads every domain survey, then reports overall status as Full and, on initial log-on,
        /// deletes all local domain surveys. After that it uploads unexpected errors, tells the UI
        /// the upload finished, and stops the interviews cache.
        /// </summary>
        protected internal async Task SyncUploadSurveysAsync(CancellationToken cancellationToken)
        {
            Log.Information("Started uploading surveys");

            await UploadSurveysAsync(cancellationToken).ConfigureAwait(false);

            await _cmdletInvoker.UpdateSyncStatusAsync(SyncType.Full, !_hasError, cancellationToken).ConfigureAwait(false);

            if (_isInitialLogOn)
            {
                await DeleteSurveysAsync(cancellationToken).ConfigureAwait(false);
            }

            await _cmdletInvoker.UploadUnexpectedErrorsAsync(cancellationToken).ConfigureAwait(false);

            SyncPlugin.NotifyUiUploadFinished();

            await _cmdletInvoker.StopInterviewsCacheAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Example: two surveys of 300,000 and 200,000 bytes, a 1,000,000-byte database on a full
        /// sync with SyncDb on, and a 50,000-byte vault folder give 1,550,000.
        /// </summary>
        protected long GetUploadFileSize(string surveyId, bool fullSync)
        {
            // An empty survey id sizes every survey for the domain; otherwise only the named
            // survey is sized.
            var surveys = string.IsNullOrEmpty(surveyId) ?
                _surveysRepository.FindSurveysForDomain().ToList() :
                new List<Survey>
                {
                    _surveysRepository.FindSurvey(surveyId)
                };

            long fileSize = 0;

            if (fullSync && _settingsManager.GetBool(SettingKey.SyncDb))
            {
                long dbFileSize = _cmdletInvoker.GetFileSizeOfCurrentDomainDatabase();
                Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("databaseFileSize", dbFileSize).Information("Getting upload database file size");
                fileSize += dbFileSize;
            }

            fileSize += surveys.Sum(survey => DetermineUploadFileSize(survey));
            fileSize += _cmdletInvoker.GetSizeOfDomainVaultFolder();

            return fileSize;
        }

        protected bool EnsureStorageSpace(long downloadFileSize)
        {
            long availableStorageSpace = _environmentInfo.AvailableStorageSpace;
            // Strict comparison: a download exactly equal to the free space is rejected.
            return downloadFileSize < availableStorageSpace;
        }

        internal virtual async Task UploadSurveysAsync(CancellationToken cancellationToken)
        {
            var surveyTodos = _surveysRepository.FindSurveysForDomain().ToList();

            // The UI is told the survey count only when there is at least one survey; with none,
            // the parallel handler is called with an empty list.
            if (surveyTodos.Any())
            {
                SyncPlugin.NotifyUiUploadSurveyCount(surveyTodos.Count);
                SyncPlugin.NotifyUiUploadMessage("surveys", null, false);
            }

            try
            {
                await _parallelHandler.ExecuteAsync(surveyTodos, async (survey) =>
                {
                    await ProcessDelegateAsync(survey, cancellationToken).ConfigureAwait(false);
                }, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failing survey has already updated its own status in UploadSurveyAsync; here
                // the failure is logged, unwrapped and rethrown.
                Log.Error(ex, "Uploading surveys failed.");

                if (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }

                throw;
            }
        }

        internal async Task ProcessDelegateAsync(Survey survey, CancellationToken cancellationToken)
        {
            // Every survey in a bulk upload is sent as a Full upload.
            await UploadSurveyAsync(survey, true, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes every survey stored locally for the domain, passing false as the second argument
        /// of DeleteSurveyAsync.
        /// </summary>
        protected async Task DeleteSurveysAsync(CancellationToken cancellationToken)
        {
            var surveys = _surveysRepository.FindSurveysForDomain();

            foreach (var survey in surveys)
            {
                await _cmdletInvoker.DeleteSurveyAsync(survey.SurveyId, false, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// On failure the run-wide error flag is set, the survey is marked unsuccessful, and that
        /// status is reported and stored before the original exception is rethrown.
        /// </summary>
        protected async Task UploadSurveyAsync(Survey survey, bool fullSync, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(survey, nameof(survey));

            try
            {
                await _cmdletInvoker.UploadSurveyAsync(survey.SurveyId, fullSync ? SyncType.Full : SyncType.Refresh, cancellationToken).ConfigureAwait(false);
                SyncPlugin.NotifyUiUploadMessage("survey", survey.SurveyName, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Upload survey failed");
                _hasError = true;
                survey.IsLastSyncSuccessful = false;
                try
                {
                    await _cmdletInvoker.UpdateSyncStatusAsync(fullSync ? SyncType.Full : SyncType.Refresh, survey.SurveyId, survey.IsLastSyncSuccessful, cancellationToken).ConfigureAwait(false);
                    _surveysRepository.UpdateSurveyStatus(survey);
                }
                catch (Exception updateException)
                {
                    Log.WithCustomProperty(nameof(survey.SurveyId), survey.SurveyId).Error(updateException, "UpdatingSyncStatus encountered error for survey");
                    // If reporting the status fails, that exception is rethrown instead of the
                    // upload failure.
                    throw;
                }
                throw;
            }
        }

        protected void ResetBlockedSurveysAndSamplingPoints(string interviewerId)
        {
            // Keeps only entries whose key differs from this interviewer; for example, entries
            // keyed A, B and A with interviewer A leave only B.
            var blockedSurveys = _settingsManager.GetBlockedSurveys().Where(bs => bs.Key != interviewerId);
            _settingsManager.SetBlockedSurveys(blockedSurveys.ToList());

            var blockedSamplingPoints = _settingsManager.GetBlockedSamplingPoints().Where(bs => bs.Key != interviewerId);
            _settingsManager.SetBlockedSamplingPoints(blockedSamplingPoints.ToList());
        }

        /// <summary>
        /// With a survey id, only that survey is fetched from the server, and 0 is returned when
        /// the server has none; without an id, the sizes of all server surveys are summed.
        /// </summary>
        internal async Task<long> GetSurveyListSizeAsync(string surveyId, IList<SurveyMediaFiles> surveysMediaFilesList, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrEmpty(surveyId))
            {
                var survey = await _cmdletInvoker.GetSurveyFromServerAsync(surveyId, cancellationToken).ConfigureAwait(false);

                if (survey != null)
                {
                    return await DetermineSurveyDownloadSizeAsync(survey, surveysMediaFilesList, cancellationToken).ConfigureAwait(false);
                }

                return 0;
            }
            else
            {
                long fileSize = 0;
                var surveys = await _cmdletInvoker.GetSurveysFromServerAsync(cancellationToken).ConfigureAwait(false);

                foreach (var survey in surveys)
                {
                    fileSize += await DetermineSurveyDownloadSizeAsync(survey, surveysMediaFilesList, cancellationToken).ConfigureAwait(false);
                }

                return fileSize;
            }
        }

        protected async Task<long> DetermineSurveyDownloadSizeAsync(SurveyInfo survey, IEnumerable<SurveyMediaFiles> surveysMediaFilesList, CancellationToken cancellationToken)
        {
            // Starts from a fixed default survey size plus quick codes, then adds matching media
            // files, sampling point images and interviewer instructions.
            long fileSize = SyncSurveyParameters.DefaultSurveySize + _cmdletInvoker.DetermineQuickCodeDownloadSize(survey);

            // Unlike RefreshSurveyAsync, this match compares survey ids with case sensitivity.
            var surveyMediaFile = surveysMediaFilesList.FirstOrDefault(x => x.SurveyId == survey.SurveyId);

            if (surveyMediaFile != null)
            {
                fileSize += surveyMediaFile.MediaDownloadFiles.MediaToDownload.Select(m => m.Size).Sum();
            }

            fileSize += await _cmdletInvoker.DetermineSamplingPointImageDownloadSize(survey, cancellationToken).ConfigureAwait(false);
            fileSize += _cmdletInvoker.DetermineInterviewerInstructionDownloadSize(survey);

            return fileSize;
        }

        /// <summary>
        /// Maps a failure to a result code by its type name, so any exception class with a matching
        /// name is treated the same. Known names return immediately; all others fall through to the
        /// network checks with ServerError as the default.
        /// </summary>
        private SyncResultCode HandleErrorMessage(Exception ex)
        {
            var resultCode = SyncResultCode.ServerError;
            string typeName = ex?.GetType().Name;

            switch (typeName)
            {
                case "ClientSessionCanceledException":
                    Log.WithCustomProperty("UserName", CurrentUser.UserName).Error("Sync session cancelled");
                    resultCode = SyncResultCode.ServerError;
                    return resultCode;
                case "AuthenticationException":
                    Log.WithCustomProperty("UserName", CurrentUser.UserName).Error("Sign-in unsuccessful");
                    resultCode = SyncResultCode.WrongCredentials;
                    return resultCode;
                case "DomainInactiveException":
                    Log.WithCustomProperty("DomainName", CurrentUser.DomainName).Error("Domain is inactive");
                    resultCode = SyncResultCode.DomainInactive;
                    return resultCode;
                case "ClientVersionException":
                    Log.WithCustomProperty("ClientVersion", DeviceInformation.AppVersionCode).Error(ex, "Client version too low");
                    resultCode = SyncResultCode.SignVersionError;
                    return resultCode;
                case "DiskFullException":
                    Log.Error(ex, EnvironmentFuncs.GetResourceString("not-enough-storage-on-device"));
                    resultCode = SyncResultCode.NotEnoughSpace;
                    return resultCode;
                default:
                    Log.Error(ex, "Error syncing");
                    break;
            }

            string innerTypeName = ex?.InnerException?.GetType().Name;

            // Network failures are recognized on the exception itself or on its direct inner
            // exception.
            if (typeName == "UnknownHostException" || innerTypeName == "UnknownHostException")
            {
                resultCode = SyncResultCode.UnknownHost;
            }
            else if (typeName == "SocketTimeoutException" || innerTypeName == "SocketTimeoutException")
            {
                resultCode = SyncResultCode.TimeOut;
            }
            else if (typeName == "SSLHandshakeException" || innerTypeName == "SSLHandshakeException")
            {
                // An SSL handshake failure becomes CertificateError only when a certificate
                // exception sits one or two levels down; otherwise it stays ServerError.
                if (ex.InnerException?.GetType().Name == "CertificateException" || ex.InnerException?.InnerException?.GetType().Name == "CertificateException")
                {
                    resultCode = SyncResultCode.CertificateError;
                }
            }

            return resultCode;
        }
    }
}
