/*
 * Runs a sync through the shared SyncBase logic and gathers the outcome into a SyncResult.
 * ExecuteAsync keeps the plugin from the parameters, creates a fresh result with status Unknown
 * and awaits the base sync overload. The overridden callbacks here then fill in that result for
 * success, error, unassignment and a needed reboot. ConfigureSyncPlugin hands the base whichever
 * plugin the latest ExecuteAsync stored. After the sync, the result is also passed to the event
 * tracker when an AppCenter secret setting exists.
 */
namespace Nfield.Capi.Client.Core.Business
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Newtonsoft.Json.Linq;

    using Nfield.Capi.Client.Core.Business.Models;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Commands;
    using Nfield.Capi.Client.Core.Commands.Cmdlets;
    using Nfield.Capi.Client.Core.Communication;
    using Nfield.Capi.Client.Core.FormsInterfaces;
    using Nfield.Capi.Client.Core.Infrastructure;
    using Nfield.Capi.Client.Core.Localization;
    using Nfield.Capi.Client.Core.Logging;
    using Nfield.Capi.Client.Core.Plugins;
    using Nfield.Capi.Client.Core.Repositories;
    using Nfield.Capi.Client.Core.Threading;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Utilities;
    using TordeRia.Utilities.Extensions;

    using Serilog;

    [Binding(typeof(ISyncFunction), Behavior = BindingBehavior.MultiInstance)]
    public class SyncFunction : SyncBase, ISyncFunction
    {
        /// <summary>
        /// Holds the result of the current run. It is replaced at the start of each ExecuteAsync
        /// and filled in by the override callbacks.
        /// </summary>
        private SyncResult _syncResult;
        /// <summary>
        /// The plugin from the current parameters, kept so that ConfigureSyncPlugin can pass it to
        /// the base class.
        /// </summary>
        private ISyncPlugin _syncPlugin;
        private readonly ISettingsManager _settingsManager;
        private readonly IAppCenterEventTraker _appCenterEventTraker;

        #region Constructors and Destructors

        public SyncFunction(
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
            IAppCenterEventTraker appCenterManager,
            ICurrentUser currentUser,
            IFeatureToggleService featureToggleService)
            : base(
                log,
                settingsManager,
                surveysRepository,
                interviewResultsRepository,
                usersRepository,
                cmdletInvoker,
                stateManager,
                autoSyncService,
                environmentFuncs,
                interviewServiceManager,
                environmentInfo,
                parallelHandler,
                deviceInformation,
                currentUser,
                featureToggleService)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(usersRepository, "usersRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(autoSyncService, "autoSyncService");
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
            Ensure.ArgumentNotNull(interviewServiceManager, "interviewServiceManager");
            Ensure.ArgumentNotNull(environmentInfo, "environmentInfo");
            Ensure.ArgumentNotNull(parallelHandler, "parallelHandler");
            Ensure.ArgumentNotNull(deviceInformation, "deviceInformation");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            Ensure.ArgumentNotNull(appCenterManager, "appCenterManager");

            this._settingsManager = settingsManager;
            // Only the settings manager and the tracker are kept here; every other dependency is
            // passed only to the base constructor.
            _appCenterEventTraker = appCenterManager;
        }

        #endregion

        #region Public Methods and Operators
        
        public async Task<SyncResult> ExecuteAsync(SyncParameters syncParameters)
        {
            Ensure.ArgumentNotNull(syncParameters, "syncParameters");
            _syncPlugin = syncParameters.SyncPlugin;
            // The status starts as Unknown, so a run in which no callback fires returns Unknown.
            // IsInitialLogon is copied from the parameters.
            this._syncResult = new SyncResult
                                   {
                                       Status = CommandStatusCode.Unknown,
                                       UnAssignedFromSurvey = false,
                                       IsInitialLogon = syncParameters.IsInitialLogOn
                                   };
            
            // The base overload's own outcome is not read here; the caller sees only the result
            // object that the callbacks fill in.
            await ExecuteAsync(syncParameters.SyncType, syncParameters.IsInitialLogOn, syncParameters.SurveyId,
                syncParameters.SamplingPointId, syncParameters.CancellationToken).ConfigureAwait(false);

            // Log results to AppCenter
            if (!String.IsNullOrEmpty(_settingsManager.GetSetting(SettingKey.AppCenterSecretName)))
            {
                // Tracking happens only after the sync has finished and only when the AppCenter
                // secret setting is non-empty, so the tracked result holds the final status.
                LogSyncResultToAppCenter(syncParameters);
            }

            return _syncResult;
        }

        protected override void SyncingSuccess()
        {
            // Transfer sizes and sync time come from the base class and are copied only on
            // success; the error path does not set them.
            this._syncResult.Status = CommandStatusCode.Ok;
            this._syncResult.SyncResultCode = SyncResultCode.OK;
            this._syncResult.UploadedSizeInMbs = this.UploadedSizeInMbs;
            this._syncResult.DownloadedSizeInMbs = this.DownloadedSizeInMbs;
            this._syncResult.SyncTimeInSeconds = this.SyncTimeInSeconds;
        }

        protected override void SyncingError(SyncResultCode syncResultCode)
        {
            // The exception stored by the base class is attached so that the caller can see why
            // the sync failed.
            this._syncResult.Status = CommandStatusCode.Error;
            this._syncResult.Exception = this.StoredException;
            this._syncResult.SyncResultCode = syncResultCode;
        }

        protected override void UnassignedFromSurvey()
        {
            // This only sets the flag; status and result code are left to the success or error
            // callback.
            this._syncResult.UnAssignedFromSurvey = true;
        }

        protected internal override void AppRebootNeeded()
        {
            // A reboot is flagged only when the WebServer setting is exactly "WebServerEmbedIO";
            // with any other value NeedsReboot stays unset.
            if (this._settingsManager.GetSetting(SettingKey.WebServer) == "WebServerEmbedIO")
            {
                this._syncResult.NeedsReboot = new SyncTemplatesStatus
                {
                    AppRebootNeeded = true
                };
            }
        }

        protected internal override void ConfigureSyncPlugin()
        {
            // The base class receives the plugin saved by the latest ExecuteAsync, or null if none
            // has run yet.
            SyncPlugin = _syncPlugin;
        }

        /// <summary>
        /// This overload takes a command parameter and a completion callback. Here it only logs an
        /// error and returns a completed task, so no sync runs through it and onComplete is never
        /// called.
        /// </summary>
        protected override Task ExecuteAsync(
            SyncCommandParameter parameter,
            Action<CommandResult> onComplete,
            CancellationToken cancellationToken)
        {
            this.Log.Error(
                "ExecuteAsync(SyncCommandParameter parameter, Action<CommandResult> onComplete, CancellationToken cancellationToken) should not be invoked");
            return Task.CompletedTask;
        }

        public void LogSyncResultToAppCenter(SyncParameters syncParameters)
        {
            // The current parameters are sent together with the current result; when called from
            // ExecuteAsync, that result reflects the run that has just finished.
            _appCenterEventTraker.TrackSyncEvent(syncParameters, _syncResult);
        }

        #endregion
    }
}
