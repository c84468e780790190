/*
 * Refreshes one survey's target counts from the server. If a connection is available, it signs in
 * to sync, uploads the survey partially, downloads sampling point counts when a sampling point id
 * is given, and then downloads survey counts. Each failure maps to an
 * UpdateJoinTargetsCountsResult. Once the connection check passes, a partial sync history entry is
 * saved and SyncSignOut is called whatever happens. The cmdlet invoker carries out each remote
 * step, and the surveys repository supplies and stores the survey record.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(IUpdateJoinTargetsCountsFunction), Behavior = BindingBehavior.Singleton)]
    public class UpdateJoinTargetsCountsFunction
        : IUpdateJoinTargetsCountsFunction
    {
        private readonly ILogger _logger;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly INetworkManager _networkManager;
        private readonly ISurveysRepository _surveysRepository;

        public UpdateJoinTargetsCountsFunction(ILogger logger, INetworkManager networkManager, ISurveysRepository surveysRepository, ICmdletInvoker cmdletInvoker)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(networkManager, "networkManager");

            _logger = logger.ForContext(GetType());
            _surveysRepository = surveysRepository;
            _cmdletInvoker = cmdletInvoker;
            _networkManager = networkManager;
        }

        /// <summary>
        /// surveyId must be non-null; samplingPointId may be null or empty. With no connection it
        /// returns NoInternetConnection without signing in or recording history. No cancellation is
        /// passed down.
        /// </summary>
        public async Task<UpdateJoinTargetsCountsResult> ExecuteAsync(string surveyId, string samplingPointId)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");
            if (!_networkManager.IsConnectionAvailable)
            {
                return UpdateJoinTargetsCountsResult.NoInternetConnection;
            }
            return await UpdateCounts(surveyId, samplingPointId, CancellationToken.None)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Steps run in order and stop at the first failure: sign in, upload, sampling point
        /// counts, survey counts. successState only sets the history code, so an upload failure or
        /// an exception records UnknownError, while an InterviewerUnassigned result still records
        /// OK.
        /// </summary>
        private async Task<UpdateJoinTargetsCountsResult> UpdateCounts(string surveyId, string samplingPointId, CancellationToken cancellationToken)
        {
            var survey = _surveysRepository.FindSurvey(surveyId);
            var result = UpdateJoinTargetsCountsResult.Success;
            var successState = true;
            try
            {
                await _cmdletInvoker.SyncSignInAsync(cancellationToken)
                    .ConfigureAwait(false);
                
                // An upload failure returns ApiError here; the finally block still runs, saving
                // history and signing out.
                if (!await PartialUploadSurveyAsync(survey, cancellationToken).ConfigureAwait(false))
                {
                    result = UpdateJoinTargetsCountsResult.ApiError;
                    successState = false;
                    return result;
                }

                // This step is skipped when samplingPointId is null or empty. A false result is
                // read as the interviewer no longer being assigned.
                if (!string.IsNullOrEmpty(samplingPointId)
                    && !await _cmdletInvoker.DownloadSPCountsAsync(surveyId, samplingPointId, cancellationToken).ConfigureAwait(false))
                {
                    _logger.WithCustomProperty("samplingPointId", samplingPointId)
                        .Warning("Download samplingPointId that interviewer is no longer assigned to");
                    result = UpdateJoinTargetsCountsResult.InterviewerUnassigned;
                    return result;
                }

                if (!await _cmdletInvoker.DownloadSurveyCountsAsync(surveyId, cancellationToken).ConfigureAwait(false))
                {
                    _logger.WithCustomProperty("surveyId", surveyId)
                        .Warning("Download survey that interviewer is no longer assigned to");
                    result = UpdateJoinTargetsCountsResult.InterviewerUnassigned;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from sign-in, becomes ApiError and is logged with
                // the survey id instead of being rethrown.
                _logger.Error(ex, "UpdatingSurveyCountsFunction surveyId: " + surveyId);
                result = UpdateJoinTargetsCountsResult.ApiError;
                successState = false;
            }
            finally
            {
                // This runs on every exit from the try, early returns included, so SyncSignOut is
                // always called. The history entry is always of type Partial.
                _cmdletInvoker.SaveSyncHistory(surveyId, successState ? SyncResultCode.OK : SyncResultCode.UnknownError, TordeRia.Nfield.Capi.Interviewing.Service.Client.SyncType.Partial);
                _cmdletInvoker.SyncSignOut();
            }

            return result;
        }

        /// <summary>
        /// Returns true when the partial upload completes. On failure it logs the error, then tries
        /// to mark the partial sync as unsuccessful through the invoker and in the stored survey.
        /// Errors from that marking are logged and swallowed, and false is returned either way.
        /// </summary>
        private async Task<bool> PartialUploadSurveyAsync(ClientData.Survey survey, CancellationToken cancellationToken)
        {
            try
            {
                await _cmdletInvoker.UploadSurveyAsync(survey.SurveyId, TordeRia.Nfield.Capi.Interviewing.Service.Client.SyncType.Partial, cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Upload survey failed");

                try
                {
                    await _cmdletInvoker.UpdateSyncStatusAsync(TordeRia.Nfield.Capi.Interviewing.Service.Client.SyncType.Partial, false, cancellationToken).ConfigureAwait(false);
                    survey.IsLastSyncSuccessful = false;
                    _surveysRepository.UpdateSurveyStatus(survey);
                }
                catch (Exception updateEx)
                {
                    _logger.WithCustomProperty("SurveyId", survey.SurveyId).Error(updateEx, "UpdatingSyncStatus encountered error for survey");
                }

                return false;
            }
        }
    }
}
