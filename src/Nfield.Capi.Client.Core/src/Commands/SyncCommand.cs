/*
 * Runs one device synchronisation pass, either for a single survey (when a survey id is given) or
 * for the whole domain, and reports the outcome through a completion callback, dialogs and
 * navigation. Execute signs in, computes the upload size, uploads logs and the database in
 * parallel, then either refreshes the one survey or runs FullSync. FullSync uploads every survey
 * while preparing the download, checks free storage, then downloads templates, response codes and
 * surveys. The fields _isInitialLogon and _hasError carry state from Execute into the helper
 * methods. Auto-sync is stopped for the whole run, and the finally block always records history
 * and signs out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Authentication;
using System.Threading;

using AutoMapper;

using Newtonsoft.Json.Linq;

using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Localization;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Threading;
using Nfield.Capi.Client.Core.UI;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [CommandDefinition("Sync")]
    public class SyncCommand : CommandBase<SyncCommandParameter>
    {
        private readonly IApplicationSettings _applicationSettings;
        private readonly IStateManager _stateManager;
        private readonly ILogger _log;
        private readonly ISyncPlugin _syncPlugin;
        private readonly IDialogPlugin _dialogPlugin;
        private readonly ILocalizer _localizer;
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly INavigationProvider _navigationProvider;
        private readonly IAutoSyncService _autoSyncService;
        private readonly IWebViewCacheCleaner _webViewCacheCleaner;
        private readonly IAndroidDeviceSettings _androidDeviceSettings;
        private readonly IParallelHandler _parallelHandler;
        /// <summary>
        /// Set by UploadSurvey when any survey upload throws. Read when reporting the overall sync
        /// status, so one failed survey marks the status as unsuccessful.
        /// </summary>
        private bool _hasError;
        /// <summary>
        /// Copied from the parameter at the start of Execute. It decides whether surveys are
        /// deleted after upload, whether the media list is rebuilt, and whether a failure signs the
        /// user out.
        /// </summary>
        private bool _isInitialLogon;

        /// <summary>
        /// Rejects every null dependency up front. The sync plugin is read once from the provider
        /// here, so later changes to the provider's current plugin are not seen by this instance.
        /// </summary>
        public SyncCommand(
            ILogger log,
            ISyncPluginProvider syncPluginProvider,
            ILocalizer localizer,
            IApplicationSettings applicationSettings,
            ISurveysRepository surveysRepository,
            IInterviewResultsRepository interviewResultsRepository,
            IUsersRepository usersRepository,
            ICmdletInvoker cmdletInvoker,
            INavigationProvider navigationProvider,
            IStateManager stateManager,
            IDialogPlugin dialogPlugin,
            IAutoSyncService autoSyncService,
            IWebViewCacheCleaner webViewCacheCleaner,
            IAndroidDeviceSettings androidDeviceSettings,
            IParallelHandler parallelHandler)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(syncPluginProvider, "syncPluginProvider");
            Ensure.ArgumentNotNull(localizer, "localizer");
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(usersRepository, "usersRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(navigationProvider, "navigationProvider");
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(dialogPlugin, "dialogPlugin");
            Ensure.ArgumentNotNull(autoSyncService, "autoSyncService");
            Ensure.ArgumentNotNull(webViewCacheCleaner, "webViewCacheCleaner");
            Ensure.ArgumentNotNull(androidDeviceSettings, "androidDeviceSettings");
            Ensure.ArgumentNotNull(parallelHandler, "parallelHandler");

            _log = log.ForContext(GetType());
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            _localizer = localizer;
            _applicationSettings = applicationSettings;
            _surveysRepository = surveysRepository;
            _interviewResultsRepository = interviewResultsRepository;
            _usersRepository = usersRepository;
            _cmdletInvoker = cmdletInvoker;
            _navigationProvider = navigationProvider;
            _stateManager = stateManager;
            _dialogPlugin = dialogPlugin;
            _autoSyncService = autoSyncService;
            _webViewCacheCleaner = webViewCacheCleaner;
            _androidDeviceSettings = androidDeviceSettings;
            _parallelHandler = parallelHandler;
        }

        /// <summary>
        /// Runs the sync and calls onComplete with Ok, Unauthorized or Error, except on the
        /// session-cancelled path and when FullSync returns false, where no result is passed. Steps
        /// run in sequence and block on each async call. The finally block runs on every exit,
        /// including the early return.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Nfield.Capi.Client.Core.Plugins.ISyncPlugin.UpdateUiMessage(System.String)")]
        protected override void Execute(SyncCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            // Becomes true only once every sync step has succeeded. The finally block uses it to
            // pick the history code and to decide whether to sign out a first-time user.
            var completeUnit = false;
            var surveyWasDeleted = false;
            _isInitialLogon = parameter.IsInitialLogOn;

            try
            {
                _stateManager.OnTransitioning();
                _syncPlugin.NotifyUiSyncStarted();
                // Waits for auto-sync to stop so it cannot run alongside this pass. It is
                // restarted only on success or in the general error handler.
                _autoSyncService.Stop().Wait();

                // Signs in before any upload or size query. The matching SyncSignOut is in the
                // finally block, so it runs even when a later step throws.
                _cmdletInvoker.SyncSignInAsync(CancellationToken.None).GetAwaiter().GetResult();

                DetermineUploadFileSize(parameter);

                // Log upload and database upload are independent, so the parallel handler may run
                // them together. Each helper checks the sync type itself and does nothing when it
                // does not apply.
                var actions = new List<Action>();
                actions.Add(() => UploadLogsWhenNeeded(parameter));
                actions.Add(() => UploadDatabaseWhenNeeded(parameter));

                try
                {
                    _parallelHandler.Execute(actions, action => action(), CancellationToken.None);
                }
                catch (Exception ex)
                {
                    // If the handler wraps a failure, the inner exception is rethrown with its
                    // original stack trace. This lets the catch blocks below match its real type,
                    // such as AuthenticationException, instead of the wrapper.
                    if (ex.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }

                    throw;
                }

                // A survey id selects the single-survey path. An empty or null id runs the full
                // domain sync.
                if (!string.IsNullOrEmpty(parameter.SurveyId))
                {
                    _syncPlugin.NotifyUiUploadMessage("survey", null, false);
                    // Partial sync only uploads the survey and refreshes its counts. Any other
                    // type re-uploads it, downloads its media and syncs it. A false result from
                    // either method means counts could not be refreshed, so the local survey is
                    // deleted.
                    if (parameter.SyncType == SyncType.Partial ? RefreshSurveyCounts(parameter.SurveyId, parameter.SamplingPointId) : RefreshSurvey(parameter.SurveyId, parameter.SamplingPointId))
                    {
                    }
                    else
                    {
                        _log.WithCustomProperty("SurveyId", parameter.SurveyId).Warning("Interviewer not assigned to survey, deleting survey.");
                        _cmdletInvoker.DeleteSurveyAsync(parameter.SurveyId, true, CancellationToken.None).GetAwaiter().GetResult();
                        surveyWasDeleted = true;
                    }

                    // Reports the status for the single-survey path only. The full path reports
                    // its own status inside SyncUploadSurveys.
                    _cmdletInvoker.UpdateSyncStatusAsync(SyncType.Partial, !_hasError, CancellationToken.None).GetAwaiter().GetResult();
                }
                else
                {
                    // FullSync returns false only during an initial logon, after it has already
                    // navigated to sign-in. Returning here skips the success steps, so finally
                    // records UnknownError and removes the user.
                    if (!FullSync())
                    {
                        return;
                    }
                }

                if (string.IsNullOrEmpty(parameter.SurveyId))
                {
                    // actionLabel "finishing update" needs to remain visible long enough to be noticed by the interviewer
                    Thread.Sleep(1000);
                }

                _log.Verbose("Finished uploading surveys");
                completeUnit = true;
                _syncPlugin.NotifyUiSyncFinished();

                // Only a full sync clears the auto-sync queue before restarting it. A partial or
                // single-survey run keeps queued work.
                if (parameter.SyncType == SyncType.Full)
                {
                    _autoSyncService.ClearQueue();
                }

                _autoSyncService.Start(CancellationToken.None);

                onComplete(new CommandResult(CommandStatus.OkStatus));

                // The completion callback has already been called here. For a full sync nothing
                // follows; for a single survey, the unassigned dialog may still be shown.
                if (string.IsNullOrEmpty(parameter.SurveyId))
                {
                    return;
                }

                if (surveyWasDeleted)
                {
                    _dialogPlugin.ShowUnassignedFromSurveyDialog();
                }
            }
            catch (AuthenticationException ae)
            {
                // Wrong credentials report Unauthorized with a localized message, then send the
                // user to the sign-in screen.
                _log.Error(ae, "Authentication error on sync");
                var localizedString = _localizer.GetLocalizedString("messages.sign-in.wrong-credentials");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Unauthorized, localizedString)));
                _navigationProvider.GoToUrl(ScreensUrls.SignInUrl);
            }
            catch (ClientSessionCanceledException clientSessionCanceled)
            {
                // A cancelled session is logged and the user goes back to the survey list. No
                // CommandResult is passed to onComplete.
                _log.Error(clientSessionCanceled, "Sync session cancelled");
                _navigationProvider.GoToUrl(ScreensUrls.SurveyListPage, null, true);
            }
            catch (Exception ex)
            {
                // The result carries the raw exception message. The dialog below gets a
                // localization key chosen by HandleErrorMessage.
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message)));

                var errorMessage = HandleErrorMessage(ex);

                _dialogPlugin.ShowSyncFailedDialog(parameter.SurveyId, surveyWasDeleted, errorMessage, false);
                _autoSyncService.Start(CancellationToken.None);
            }
            finally
            {
                // Runs on every exit. It restores the default state, saves history as OK only when
                // completeUnit was reached, and signs out the sync session.
                _stateManager.OnDefault();

                _cmdletInvoker.SaveSyncHistory(parameter.SurveyId, completeUnit ? SyncResultCode.OK : SyncResultCode.UnknownError, parameter.SyncType);

                _cmdletInvoker.SyncSignOut();

                // A first-time user whose initial sync did not finish is removed, and the current
                // user is reset. They must sign in again rather than start with incomplete data.
                if (!completeUnit && _isInitialLogon)
                {
                    _log.Warning("Signing out user after failed initial sync");
                    _usersRepository.RemoveUser(CurrentUser.Current.DomainId);
                    CurrentUser.Current.Reset();
                }
            }
        }

        /// <summary>
        /// Maps an exception to a localization key, defaulting to "messages.server-error". It
        /// compares type names as strings, so any class with a matching simple name matches,
        /// whatever its namespace.
        /// </summary>
        private string HandleErrorMessage(Exception ex)
        {
            var message = "messages.server-error";

            string exTypeName = ex.GetType().Name;
            if (exTypeName == "DomainInactiveException")
            {
                _log.WithCustomProperty("DomainName", CurrentUser.Current.DomainName).Error("Domain is inactive");
                message = "messages.domain-inactive";
            }
            else if (exTypeName == "ClientVersionException")
            {
                _log.WithCustomProperty("ClientVersion", _applicationSettings.VersionNumber).Error(ex, "Client version too low");
                message = "messages.sign-in.version-error";
            }
            else if (exTypeName == "DiskFullException")
            {
                _log.Error(ex, "Not enough space on storage");
                message = "messages.not-enough-storage-on-device";
            }
            else
            {
                _log.Error(ex, "Error syncing");

                // For the network cases, either the exception itself or its direct inner exception
                // may carry the name. For example, a wrapper whose inner exception is
                // UnknownHostException yields "messages.unknownhost-error".
                string innerType = ex.InnerException?.GetType()?.Name;

                if (exTypeName == "UnknownHostException" || innerType == "UnknownHostException")
                {
                    message = "messages.unknownhost-error";
                }
                else if (exTypeName == "SocketTimeoutException" || innerType == "SocketTimeoutException")
                {
                    message = "messages.timeout-error";
                }
                else if (exTypeName == "SSLHandshakeException" || innerType == "SSLHandshakeException")
                {
                    // A handshake failure gets the certificate message only when a
                    // CertificateException sits one or two levels below the outer exception.
                    // Otherwise the key stays "messages.server-error".
                    if (ex.InnerException?.GetType()?.Name == "CertificateException" ||
                        ex.InnerException?.InnerException?.GetType()?.Name == "CertificateException")
                    {
                        message = "messages.certificate-error";
                    }
                }
            }

            return message;
        }

        /// <summary>
        /// Logs are uploaded only on a full sync.
        /// </summary>
        private void UploadLogsWhenNeeded(SyncCommandParameter parameter)
        {
            if (parameter.SyncType == SyncType.Full)
            {
                _cmdletInvoker.UploadLogsAsync(CancellationToken.None).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// The database is uploaded for any type except Partial, and only when the setting is
        /// enabled.
        /// </summary>
        private void UploadDatabaseWhenNeeded(SyncCommandParameter parameter)
        {
            if (parameter.SyncType != SyncType.Partial && _applicationSettings.ShouldUploadDatabaseOnSync)
            {
                _syncPlugin.NotifyUiUploadMessage("database", "", false);
                _cmdletInvoker.UploadDatabaseAsync(CancellationToken.None).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Sends the expected upload byte count to the UI for any sync type except Partial. A
        /// partial sync reports no size.
        /// </summary>
        private void DetermineUploadFileSize(SyncCommandParameter parameter)
        {
            if (parameter.SyncType != SyncType.Partial)
            {
                // Log file size counts only on Full. For example, Full with 2000 bytes of logs, a
                // 5000-byte database, surveys of 300 and 700 bytes and a 100-byte vault gives
                // 8100.
                long uploadFileSize = parameter.SyncType == SyncType.Full ? _cmdletInvoker.GetFileSizeOfLogs() : 0;
                uploadFileSize += GetUploadFileSize(parameter.SurveyId, parameter.SyncType == SyncType.Full);
                _syncPlugin.NotifyUiUploadSize(uploadFileSize);
            }
        }

        /// <summary>
        /// With no sampling point, counts for the whole survey are downloaded. Otherwise only that
        /// sampling point's counts are downloaded. The cmdlet's bool result is passed straight
        /// through.
        /// </summary>
        private bool RefreshCounts(string surveyId, string samplingPointId)
        {
            if (string.IsNullOrEmpty(samplingPointId))
            {
                return _cmdletInvoker.DownloadSurveyCountsAsync(surveyId, CancellationToken.None).GetAwaiter().GetResult();
            }

            return _cmdletInvoker.DownloadSamplingPointCountsAsync(surveyId, samplingPointId, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Uploads the survey as partial, then refreshes counts. If the refresh returns false, the
        /// survey is uploaded again as full before returning false, so its data is sent before
        /// Execute deletes it.
        /// </summary>
        private bool RefreshSurveyCounts(string surveyId, string samplingPointId)
        {
            var surveyFromRepo = _surveysRepository.FindSurvey(surveyId);

            UploadSurvey(surveyFromRepo, false);

            // The log text treats a false count refresh as the interviewer no longer being
            // assigned to the survey.
            if (!RefreshCounts(surveyId, samplingPointId))
            {
                _log.WithCustomProperty("SurveyId", surveyId).Warning("Uploading survey that interviewer is no longer assigned to");

                UploadSurvey(surveyFromRepo, true);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Uploads the survey fully, then checks storage against the size of its media and other
        /// downloads, throwing DiskFullException when space is short. Counts are refreshed before
        /// the survey is synced. If the refresh returns false, the survey sync is skipped and false
        /// is returned.
        /// </summary>
        private bool RefreshSurvey(string surveyId, string samplingPointId)
        {
            var surveyFromRepo = _surveysRepository.FindSurvey(surveyId);

            UploadSurvey(surveyFromRepo, true);

            var surveyMediaFilesList = _cmdletInvoker.DetermineSurveysMediaDownloadFilesAsync(surveyId, CancellationToken.None).GetAwaiter().GetResult().ToList();

            var fileSize = CalculateDownloadSize(surveyId, surveyMediaFilesList);

            if (!EnsureStorageSpace(fileSize))
            {
                throw new DiskFullException(string.Format(CultureInfo.CurrentCulture, "Not enough storage space"));
            }

            _log.WithCustomProperty("SurveyId", surveyFromRepo.SurveyId).WithCustomProperty("DownloadFileSize", fileSize).Verbose("Refreshing survey");

            _syncPlugin.NotifyUiDownloadSize(fileSize);

            if (!RefreshCounts(surveyId, samplingPointId))
            {
                return false;
            }

            // FirstOrDefault gives null when no entry matches surveyId, and that value is passed
            // to SyncSurveyAsync unchanged.
            SurveyMediaFiles surveyMediaFile = surveyMediaFilesList.FirstOrDefault(x => x.SurveyId.Equals(surveyId));
            _cmdletInvoker.SyncSurveyAsync(surveyMediaFile, true, CancellationToken.None).GetAwaiter().GetResult();
            return true;
        }

        /// <summary>
        /// Returns true on success. Session-cancelled and disk-full exceptions always propagate.
        /// Other exceptions propagate unless this is an initial logon, in which case the method
        /// navigates to sign-in with a SyncFailed flag and returns false.
        /// </summary>
        private bool FullSync()
        {
            try
            {
                _syncPlugin.NotifyUiUploadMessage("log files", "", false);

                // The local needs an initial value because the compiler cannot see that the lambda
                // runs. PrepareDownload then overwrites the captured variable through its out
                // parameter.
                DownloadData downloadData = new DownloadData();

                var actions = new List<Action>();
                actions.Add(SyncUploadSurveys);
                // Survey upload and download preparation run through the parallel handler.
                // downloadData is read only after Execute returns, when both actions have
                // finished.
                actions.Add(() => PrepareDownload(out downloadData));

                try
                {
                    _parallelHandler.Execute(actions, action => action(), CancellationToken.None);
                }
                catch (Exception ex)
                {
                    if (ex.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }

                    throw;
                }

                // On initial logon, the survey list from PrepareDownload is replaced with the
                // media download list for all surveys, fetched with a null survey id.
                if (_isInitialLogon)
                {
                    var mediaFiles = _cmdletInvoker.DetermineSurveysMediaDownloadFilesAsync(null, CancellationToken.None).GetAwaiter().GetResult();
                    downloadData.SurveysList = mediaFiles.ToList();
                }

                var fileSize = CalculateDownloadSize(null, downloadData.SurveysList);

                if (!EnsureStorageSpace(fileSize))
                {
                    throw new DiskFullException(string.Format(CultureInfo.CurrentCulture, "Not enough storage space"));
                }

                _syncPlugin.NotifyUiDownloadSize(fileSize);

                // The non-short-circuit | makes both calls always run. Features are updated and
                // templates are synced even when the first call returns true.
                if (_cmdletInvoker.UpdateEnabledFeaturesAsync(CancellationToken.None).GetAwaiter().GetResult() | _cmdletInvoker.SyncTemplatesAsync(downloadData, CancellationToken.None).GetAwaiter().GetResult().ServiceRebootNeeded)
                {
                    // Need to clear cache only if enabled features or page templates were changed server side
                    _webViewCacheCleaner.ClearWebViewCache();
                }
                // Response codes, surveys and the interviews cache are handled in this order,
                // after storage has been checked and templates synced.
                _cmdletInvoker.DownloadResponseCodesAsync(CurrentUser.Current.DomainId, CancellationToken.None).GetAwaiter().GetResult();
                _cmdletInvoker.SyncSurveysAsync(downloadData.SurveysList, CancellationToken.None).GetAwaiter().GetResult();
                _cmdletInvoker.InitializeInterviewsCacheAsync(CancellationToken.None).GetAwaiter().GetResult();
                return true;
            }
            catch (ClientSessionCanceledException)
            {
                // Rethrown untouched so that Execute's catch blocks handle it, never the
                // initial-logon sign-in redirect below.
                throw;
            }
            catch (DiskFullException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Sync error");

                // Outside an initial logon, the error reaches Execute's general handler and the
                // sync-failed dialog.
                if(!_isInitialLogon)
                {
                    throw;
                }

                _navigationProvider.GoToUrl(ScreensUrls.SignInUrl, new JObject { { "SyncFailed", true} });
                return false;
            }
        }

        /// <summary>
        /// Uploads all domain surveys and reports the Full status using _hasError. On initial logon
        /// it then deletes every local survey. It uploads unexpected errors and stops the
        /// interviews cache, which FullSync starts again with InitializeInterviewsCacheAsync.
        /// </summary>
        internal void SyncUploadSurveys()
        {
            _log.Verbose("Started uploading surveys");
            UploadSurveys();

            _cmdletInvoker.UpdateSyncStatusAsync(SyncType.Full, !_hasError, CancellationToken.None).GetAwaiter().GetResult();

            // Only delete surveys on initial log on.
            if (_isInitialLogon)
            {
                DeleteSurveys();
            }

            _cmdletInvoker.UploadUnexpectedErrorsAsync(CancellationToken.None).GetAwaiter().GetResult();

            _syncPlugin.NotifyUiUploadFinished();

            _cmdletInvoker.StopInterviewsCacheAsync(CancellationToken.None).GetAwaiter().GetResult();
        }

         /// <summary>
         /// Uses an out parameter so it can run as a parameterless Action inside FullSync's action
         /// list.
         /// </summary>
         private void PrepareDownload(out DownloadData data)
        {
            data = _cmdletInvoker.PrepareDownloadAsync(_isInitialLogon, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Adds up the upload size of the given survey, or of every domain survey when no id is
        /// given. The database file counts only when fullSync is true and the setting is on. The
        /// vault folder size is always added.
        /// </summary>
        private long GetUploadFileSize(string surveyId, bool fullSync)
        {
            List<Survey> surveysFromREpository;
            if (string.IsNullOrEmpty(surveyId))
            {
                surveysFromREpository = _surveysRepository.FindSurveysForDomain().ToList();
            }
            else
            {
                surveysFromREpository = new List<Survey>();
                surveysFromREpository.Add(_surveysRepository.FindSurvey(surveyId));
            }
            var surveys = surveysFromREpository;

            long totalSize = 0;

            if (fullSync && _applicationSettings.ShouldUploadDatabaseOnSync)
            {
                var uploadDatabaseFileSize = _cmdletInvoker.GetFileSizeOfCurrentDomainDatabase();
                _log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("DatabaseFileSize", uploadDatabaseFileSize).Verbose("Getting upload database file size");
                totalSize += uploadDatabaseFileSize;
            }

            // Each survey contributes its answer data size plus its captured media size.
            totalSize += surveys.Sum(survey => DetermineUploadFileSize(survey));
            totalSize += _cmdletInvoker.GetSizeOfDomainVaultFolder();
            return totalSize;
        }

        private long DetermineUploadFileSize(Survey survey)
        {
            return _interviewResultsRepository.GetSizeOfClosedAndOpenAnswerData(survey.SurveyId) +
                   _cmdletInvoker.GetSizeOfCapturedMediaToUpload(survey.SurveyId);
        }

        /// <summary>
        /// Requires strictly less space than is available. A 500-byte download with exactly 500
        /// bytes free fails, and the caller then throws DiskFullException.
        /// </summary>
        private bool EnsureStorageSpace(long downloadFileSize)
        {
            var availableStorageSpace = _androidDeviceSettings.AvailableStorageSpace;

            return downloadFileSize < availableStorageSpace;
        }

        /// <summary>
        /// Uploads every domain survey through the parallel handler, each as a full upload. The
        /// first failure is logged and rethrown, unwrapped when it has an inner exception, so the
        /// sync fails.
        /// </summary>
        public virtual void UploadSurveys()
        {
            var surveys = _surveysRepository.FindSurveysForDomain().ToList();

            if (surveys.Any())
            {
                _syncPlugin.NotifyUiUploadMessage("surveys", null, false);
            }

            try
            {
                // The method group is wrapped in an Action<Survey> because the parallel handler
                // takes a per-item delegate.
                Action<Survey> action = new Action<Survey>(ProcessDelegate);
                _parallelHandler.Execute(surveys, action, CancellationToken.None);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Uploading surveys failed.");

                if (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }

                throw;
            }
        }

        /// <summary>
        /// Fixes fullSync to true so that every survey in UploadSurveys is uploaded as a full sync.
        /// </summary>
        internal void ProcessDelegate(Survey survey)
        {
            UploadSurvey(survey, true);
        }

        /// <summary>
        /// Deletes every survey in the domain one after another. It passes false as the second
        /// argument, while Execute passes true when removing a single unassigned survey.
        /// </summary>
        private void DeleteSurveys()
        {
            var surveys = _surveysRepository.FindSurveysForDomain();

            foreach(var survey in surveys)
            {
                _cmdletInvoker.DeleteSurveyAsync(survey.SurveyId, false, CancellationToken.None).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Uploads one survey as Full or Partial and tells the UI it finished. On failure, it
        /// records the failure before rethrowing, so callers still see the original error.
        /// </summary>
        private void UploadSurvey(Survey survey, bool fullSync)
        {
            try

            {
                _cmdletInvoker.UploadSurveyAsync(survey.SurveyId, (fullSync ? SyncType.Full : SyncType.Partial), CancellationToken.None).GetAwaiter().GetResult();
                _syncPlugin.NotifyUiUploadMessage("survey", survey.SurveyName, true);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Upload survey failed");
                // Marks the run and the survey as failed. The per-survey status is then sent and
                // saved so the failure stays visible after sync.
                _hasError = true;
                survey.IsLastSyncSuccessful = false;
                // If recording the failure itself throws, that second error is only logged. It
                // must not replace the upload exception.
                try
                {
                    _cmdletInvoker.UpdateSyncStatusAsync(fullSync ? SyncType.Full : SyncType.Partial, survey.SurveyId, survey.IsLastSyncSuccessful, CancellationToken.None).GetAwaiter().GetResult();
                    _surveysRepository.UpdateSurveyStatus(survey);
                }
                catch (Exception e2)
                {
                    _log.WithCustomProperty("SurveyId", survey.SurveyId).Error(e2, "UpdatingSyncStatus encountered error for survey");
                }
                // Rethrows the original upload exception, since this is the outer catch block.
                throw;
            }
        }

        /// <summary>
        /// With a survey id, returns that survey's download size, or 0 when the server returns no
        /// survey. Without one, it adds the template download size to the sizes of all surveys on
        /// the server.
        /// </summary>
        internal long CalculateDownloadSize(string surveyId, IEnumerable<SurveyMediaFiles> surveysMediaFilesList)
        {
            SurveyInfo surveyFromServer;
            IEnumerable<SurveyInfo> surveysFromServer;

            if (!string.IsNullOrEmpty(surveyId))
            {
                surveyFromServer = _cmdletInvoker.GetSurveyFromServerAsync(surveyId, CancellationToken.None).GetAwaiter().GetResult();
                if (surveyFromServer == null)
                {
                    return 0;
                }

                return DetermineSurveyDownloadSize(surveyFromServer, surveysMediaFilesList);
            }

            var templateDownloadSize = _cmdletInvoker.DetermineTemplateDownloadSizeAsync(CancellationToken.None).GetAwaiter().GetResult();
            surveysFromServer = _cmdletInvoker.GetSurveysFromServerAsync(CancellationToken.None).GetAwaiter().GetResult();

            return templateDownloadSize + surveysFromServer.Sum(survey => DetermineSurveyDownloadSize(survey, surveysMediaFilesList));
        }

        /// <summary>
        /// The estimate is a fixed 900 plus the quick-code size. It adds the sizes of all listed
        /// media when the list has an entry for this survey, then sampling point images and
        /// interviewer instructions.
        /// </summary>
        private long DetermineSurveyDownloadSize(SurveyInfo survey, IEnumerable<SurveyMediaFiles> surveysMediaFilesList)
        {
            var questionnaireFileNameLength = 900;
            var downloadSize = questionnaireFileNameLength + _cmdletInvoker.DetermineQuickCodeDownloadSize(survey);
            // Surveys with no matching media entry contribute no media bytes. For example, 900 +
            // 100 quick codes + 2000 media + 50 images + 30 instructions gives 3080.
            var surveyMediaFiles = surveysMediaFilesList.FirstOrDefault(x => x.SurveyId == survey.SurveyId);
            if (surveyMediaFiles != null)
            {
                downloadSize += surveyMediaFiles.MediaDownloadFiles.MediaToDownload.Select(m => m.Size).Sum();
            }

            downloadSize += _cmdletInvoker.DetermineSamplingPointImageDownloadSize(survey, CancellationToken.None).GetAwaiter().GetResult();
            downloadSize += _cmdletInvoker.DetermineInterviewerInstructionDownloadSize(survey);
            return downloadSize;
        }
    }
}
