/*
 * Downloads one survey's details from the server, syncs its media, then fetches the quick code,
 * sampling points, instructions PDF and response codes that apply to the survey's type. After that
 * it merges the download with any locally stored survey and stores the result. Execute drives
 * every step through the cmdlet invoker. It builds a list of actions for the parallel handler, and
 * if that handler throws an exception with an inner exception, the inner one is rethrown with its
 * original stack trace. Progress and UI messages go to the sync plugin that is resolved once in
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Threading;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncSurvey")]
    internal sealed class SyncSurveyCmdlet : CmdletBase<SyncSurveyParameters>
    {
        #region Constructors

        public SyncSurveyCmdlet(ILogger log, ICmdletInvoker cmdletInvoker, ISurveysRepository surveysRepository, ISyncPluginProvider syncPluginProvider, IParallelHandler parallelHandler)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(syncPluginProvider, "syncPluginProvider");
            Ensure.ArgumentNotNull(parallelHandler, "parallelHandler");

            // ForContext(GetType()) tags every log event from this instance with this class as its
            // source context.
            _log = log.ForContext(GetType());
            _cmdletInvoker = cmdletInvoker;
            _surveysRepository = surveysRepository;
            // The plugin is read once, so this instance keeps using the same plugin even if
            // CurrentSyncPlugin changes later.
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            _parallelHandler = parallelHandler;
        }

        #endregion

        #region Public Methods

        protected override void Execute(SyncSurveyParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            // SurveyMediaFiles supplies both the survey id and the media lists, so a null value is
            // rejected before anything is downloaded.
            Ensure.ArgumentNotNull(parameters.SurveyMediaFiles, "surveyMediaFiles");


            bool updateIfExists = parameters.UpdateIfExists;
            SurveyMediaFiles surveyMediaData = parameters.SurveyMediaFiles;
            string surveyId = surveyMediaData.SurveyId;

            _log.WithCustomProperty("SurveyId", surveyId).Debug("Downloading Survey");

            //Download survey
            Survey survey = _cmdletInvoker.DownloadSurveyDetails(surveyId);

            // Progress is reported after the details download and before media and the other
            // attachments are fetched.
            _syncPlugin.NotifyDownloadProgress(900);

            List<Action> delegates = new List<Action>();
            // The lambdas capture this copy rather than survey, because survey is reassigned below
            // to the existing record.
            Survey surveyCopy = survey;
            try
            {
                // Media sync runs on the calling thread before any parallel action is handed over,
                // so if it fails, none of the actions below are run. It sits inside the try, so
                // its failure is unwrapped in the same way.
                _cmdletInvoker.SyncSurveyMedia(surveyMediaData);
                // The quick-code action is queued for every survey type. The two branches below
                // only add actions and never remove them.
                delegates.Add(() => ProcessQuickCode(surveyCopy, surveyId));

                // Sampling points and the instructions PDF are fetched only for sampling-points
                // surveys. For a survey that is both sampling-points and KaleidoscopeAdaptive,
                // four actions are queued.
                if (survey.IsSamplingPointsSurvey())
                {
                    delegates.Add(() => _cmdletInvoker.SyncSamplingPoints(surveyCopy));
                    delegates.Add(() => ProcessInstructionsPdf(surveyCopy, surveyId));
                }
                if (survey.SurveyType() == TordeRia.Nfield.SurveyType.KaleidoscopeAdaptive)
                {
                    delegates.Add(() => _cmdletInvoker.DownloadSurveyResponseCodes(surveyId));
                }
                _parallelHandler.Execute(delegates, null);
            }
            catch (Exception exception)
            {
                // A wrapper such as an AggregateException from a worker exposes only its first
                // inner exception here. That inner exception is rethrown with its stack trace
                // intact. An exception without an inner one is rethrown as it is.
                if (exception.InnerException != null)
                    ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
            
            // The local lookup happens only after all downloads have succeeded and returns null
            // when the survey is not stored on this device.
            Survey existingSurvey = _surveysRepository.FindSurvey(surveyId);

            // When updating, only the name and settings come from the server; every other local
            // field, including counters, is kept. If no local survey exists, the downloaded survey
            // is stored.
            if (updateIfExists)
            {
                if (existingSurvey != null)
                {
                    existingSurvey.SurveyName = survey.SurveyName;
                    existingSurvey.Settings = survey.Settings;
                }

                // Example: with updateIfExists true and no local copy, existingSurvey is null, so
                // the downloaded survey is stored unchanged.
                survey = existingSurvey ?? survey;
            }
            else
            {
                // In the replace path the downloaded survey is stored, but local counters survive.
                // A survey that is new on this device is marked successful. An existing one keeps
                // its earlier flag, so a local false stays false.
                survey.IsLastSyncSuccessful = existingSurvey == null || existingSurvey.IsLastSyncSuccessful;
                if (existingSurvey != null)
                {
                    survey.SuccessfulCount = existingSurvey.SuccessfulCount;
                    survey.UnsuccessfulCount = existingSurvey.UnsuccessfulCount;
                    survey.DroppedOutInterviews = existingSurvey.DroppedOutInterviews;
                    survey.TestInterviews = existingSurvey.TestInterviews;
                }
            }

            // Exactly one store happens per run, after the merge, so a failure earlier in Execute
            // leaves the stored survey untouched.
            _cmdletInvoker.StoreSurvey(survey);

            // Uses surveyCopy, the downloaded survey, because survey may be the existing record
            // after the update branch.
            _syncPlugin.NotifyUiDownloadMessage("survey", surveyCopy.SurveyName);

        }

        /// <summary>
        /// When the survey has a non-empty PDF MD5, the PDF is downloaded and moved into place only
        /// when the download call returns true. A null or empty MD5 deletes the local PDF instead.
        /// </summary>
        private void ProcessInstructionsPdf(Survey survey, string surveyId)
        {
            if(!string.IsNullOrEmpty(survey.InstructionsPdfMd5))
            {
                if (_cmdletInvoker.DownloadInstructionsPdf(surveyId, survey.InstructionsPdfMd5, survey.InstructionsPdfAccessUrl))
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
        /// Unlike the PDF, there is no empty-MD5 check here: the MD5 and URL are always passed on,
        /// and the move happens only when the download returns true.
        /// </summary>
        private void ProcessQuickCode(Survey survey, string surveyId)
        {
            if (_cmdletInvoker.DownloadSurveyQuickCode(surveyId, survey.QuickCodeMD5, survey.QuickCodeAccessUrl))
            {
                _cmdletInvoker.MoveSurveyQuickCode(surveyId);
            }
        }
        #endregion

        #region Fields

        private readonly ILogger _log;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ISurveysRepository _surveysRepository;
        private readonly Plugins.ISyncPlugin _syncPlugin;
        private readonly IParallelHandler _parallelHandler;
        #endregion
    }
}
