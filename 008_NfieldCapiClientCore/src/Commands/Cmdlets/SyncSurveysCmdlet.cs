/*
 * Syncs the full survey list from the server. It first deletes local surveys that the server no
 * longer lists, then runs a per-survey sync in parallel through the invoker. Local survey ids are
 * captured before any deletion and passed to every worker, so each worker can tell a survey that
 * is new to this device from one it already had. Failures are logged, and an exception with an
 * inner exception is rethrown as that inner one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Threading;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [CmdletDefinition("SyncSurveys")]
    internal sealed class SyncSurveysCmdlet : CmdletBase<SyncSurveysParameters>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ILogger _log;
        private readonly IParallelHandler _parallelHandler;
        private readonly Repositories.ISurveysRepository _surveysRepository;
        private readonly Plugins.ISyncPlugin _syncPlugin;

        public SyncSurveysCmdlet(ICmdletInvoker cmdletInvoker, Repositories.ISurveysRepository surveysRepository,
            IParallelHandler parallelHandler, ILogger log, Plugins.ISyncPluginProvider syncPluginProvider)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(syncPluginProvider, "syncPluginProvider");
            Ensure.ArgumentNotNull(parallelHandler, "parallelHandler");
            Ensure.ArgumentNotNull(log, "log");

            _cmdletInvoker = cmdletInvoker;
            _surveysRepository = surveysRepository;
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            _parallelHandler = parallelHandler;
            _log = log.ForContext(GetType());
        }

        protected override void Execute(SyncSurveysParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            // get list of surveys on server
            var surveysOnServer = parameters.SurveysList.ToList();

            //delete surveys which exist locally but not on server
            var surveyIdsOnServer = surveysOnServer.Select(x => x.SurveyId).AsParallel().ToList();
            var localSurveyIds = _surveysRepository.FindSurveysForDomain().Select(s => s.SurveyId).AsParallel().ToList();

            // Deletion runs before any download. localSurveyIds still contains the deleted ids,
            // but those ids are not on the server, so no worker ever checks them.
            DeleteLocalSurveys(localSurveyIds, surveyIdsOnServer);

            //add/update remote surveys
            try
            {
                // The UI message is sent only when there is at least one survey to download.
                if (surveysOnServer.Any())
                    _syncPlugin.NotifyUiDownloadMessage("surveys", null, false);
                Action<Nfield.Capi.Client.Core.ClientData.SurveyMediaFiles> syncSurvey = 
                    survey => ProcessDelegate(survey, localSurveyIds);
                // Each server survey becomes one ProcessDelegate call. Every call reads the same
                // localSurveyIds list.
                _parallelHandler.Execute(surveysOnServer, syncSurvey);
            }
            catch (Exception exception)
            {
                _log.Error(exception, "Downloading surveys failed");
                if (exception.InnerException != null)
                    ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Internal to facilitate testing
        /// </summary>
        internal void ProcessDelegate(Nfield.Capi.Client.Core.ClientData.SurveyMediaFiles survey,
            List<string> localSurveyIds)
        {
            string surveyId = survey.SurveyId;
            try
            {
                // The update flag is passed as false for every survey in this batch.
                _cmdletInvoker.SyncSurvey(survey, false);
            }
            catch (Exception exception)
            {
                _log.WithCustomProperty("SurveyId", surveyId)
                    .Error(exception, "Downloading survey failed");
                // The survey id is logged here because the outer handler logs without it. The
                // exception is rethrown unchanged so the outer catch still sees it.
                throw;
            }
            // Only surveys that were absent locally before this run get a full sync status set to
            // true. Surveys that already existed keep their status.
            if (!localSurveyIds.Contains(surveyId))
                _cmdletInvoker.UpdateSyncStatus(TordeRia.Nfield.SyncType.Full, surveyId, true);
        }


        /// <summary>
        /// Each local id missing from the server list is deleted once, because Except removes
        /// duplicates. The false argument is passed for every deletion.
        /// </summary>
        private void DeleteLocalSurveys(IEnumerable<string> localSurveyIds, IEnumerable<string> surveyIdsOnServer)
        {
            //delete local surveys which don't exist on server
            foreach (
                string localSurvey in
                    localSurveyIds.Except(surveyIdsOnServer))
                _cmdletInvoker.DeleteSurvey(localSurvey, false);
        }
    }
}
