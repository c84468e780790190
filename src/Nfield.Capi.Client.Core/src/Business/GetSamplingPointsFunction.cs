/*
 * Lists the current interviewer's sampling points for the current survey, each wrapped with
 * progress and sync details for display. Execute filters the survey's sampling points by
 * interviewer and marks those found in the interviewer's blocked list. It reads the survey's last
 * sync record and survey type once and passes them to CreateSamplingPointItem for every point. The
 * survey type comes from a survey setting and defaults to Basic when empty. Any failure returns an
 * empty list, after logging, instead of a partial one.
 */
namespace Nfield.Capi.Client.Core.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield;
    using Models;
    using ClientData;
    using Repositories;
    using FormsInterfaces;
    using Newtonsoft.Json;
    using Serilog;
    using Utilities;
    using System.Diagnostics;
    using Nfield.Capi.Client.Core.Extensions;

    [Binding(typeof (IGetSamplingPointsFunction), Behavior = BindingBehavior.Transient)]
    public class GetSamplingPointsFunction : IGetSamplingPointsFunction
    {
        private readonly ILogger _logger;
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly ISyncHistoryRepository _syncHistoryRepository;
        private readonly ISettingsManager _settingsManager;
        private readonly ICurrentUser _currentUser;

        /// <summary>
        /// Read from the path provider once, in the constructor; a later change to the provider's
        /// path is not seen by this instance.
        /// </summary>
        private readonly string _samplingPointImagesPath;

        public GetSamplingPointsFunction(
            ILogger logger,
            ISurveySettingsRepository surveySettingsRepository,
            ISamplingPointsRepository samplingPointsRepository,
            ISyncHistoryRepository syncHistoryRepository,
            IPathProvider pathProvider,
            ISettingsManager settingsManager,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _logger = logger.ForContext(GetType());
            _surveySettingsRepository = surveySettingsRepository;
            _samplingPointsRepository = samplingPointsRepository;
            _syncHistoryRepository = syncHistoryRepository;
            _samplingPointImagesPath = pathProvider.SamplingPointImagesPath;
            _settingsManager = settingsManager;
            _currentUser = currentUser;
        }

        public IEnumerable<SamplingPointItem> Execute()
        {
            try
            {
                var retVal = new List<SamplingPointItem>();

                // Deferred filter: the interviewer check runs once for the debug serialization
                // below and again in the loop.
                var samplingPoints =
                    _samplingPointsRepository.GetSamplingPoints(_currentUser.SurveyId)
                        .Where(sp => sp.InterviewerId == _currentUser.InterviewerId);


                _logger.Debug("GetSamplingPointsFunction: " + _currentUser.SurveyId + " : " +
                            JsonConvert.SerializeObject(samplingPoints));

                // Keeps only this interviewer's blocked entries; each entry's value is compared
                // with a combined survey and sampling point id in the loop.
                var blockedSamplingPoints =
                    _settingsManager.GetBlockedSamplingPoints().Where(bs => bs.Key == _currentUser.InterviewerId);

                // One sync record serves the whole survey, so every item returned shows the same
                // last-sync details.
                var lastSync = _currentUser.SurveyId.GetLastSync(_syncHistoryRepository, _currentUser);

                // Looked up once per call; a stored value that is not a SurveyType name makes
                // Enum.Parse throw, which ends in the empty-list fallback.
                var surveyType = SurveyTypeFromSurveyId(_currentUser.SurveyId);

                foreach (var sp in samplingPoints)
                {
                    // The ids are joined with no separator, so survey "S1" with point "23" matches
                    // a stored value of "S123".
                    var isBlocked =
                        blockedSamplingPoints.Any(bs => bs.Value == sp.SurveyId + sp.SamplingPointId);

                    retVal.Add(CreateSamplingPointItem(sp, surveyType, isBlocked, lastSync));
                }
                return retVal;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetSurveysFunction exception");
            }

            // Reached only after an exception; any items built before the failure are discarded.
            return new List<SamplingPointItem>();
        }

        private SamplingPointItem CreateSamplingPointItem(SamplingPoint samplingPoint,
                                                        SurveyType surveyType,
                                                        bool isBlocked,
                                                        SyncHistory syncHistory)
        {
            var currentSample = new SamplingPointItem(samplingPoint, surveyType, _samplingPointImagesPath);

            // Without a quota target, total and successful both stay 0, so TotalTarget and
            // TotalToDo are 0. With a target of 50 and 20 successful, TotalToDo is 30; if
            // successful reaches 60, Math.Max clamps TotalToDo to 0 instead of -10.
            var total = 0;
            var successful = 0;
            if (samplingPoint.Quota.Target.HasValue)
            {
                successful = samplingPoint.Quota.SuccessfulCount;
                total = samplingPoint.Quota.Target.Value;
            }

            currentSample.IsBlocked = isBlocked;

            // The ToSync counts come from the sampling point itself, while the progress figures
            // come from its quota. With no sync record, LastSync is null, LastSyncType is 0 and
            // IsLastSyncSuccessful is false.
            currentSample.SyncInfo = new SyncInfo()
            {
                TotalTarget = total,
                ToSyncSuccessful = samplingPoint.SuccessfulCount,
                ToSyncUnsuccessful = samplingPoint.UnsuccessfulCount,
                ToSyncDroppedOutInterviews = samplingPoint.DroppedOutInterviews,
                ToSyncTestInterviews = samplingPoint.TestInterviews,
                TotalToDo = Math.Max(0, total - successful),
                LastSync = syncHistory?.LastSynchronization,
                LastSyncType = syncHistory?.SyncType ?? 0,
                IsLastSyncSuccessful = syncHistory != null && syncHistory.SyncResult == SyncResultCode.OK
            };

            return currentSample;
        }

        private SurveyType SurveyTypeFromSurveyId(string surveyId)
        {
            var surveyType = _surveySettingsRepository.GetSurveySetting(surveyId,
                                                                        (string)SurveySettingDefinition.SurveyType).Value;

            if (string.IsNullOrEmpty(surveyType))
                return SurveyType.Basic;

            return (SurveyType) (Enum.Parse(typeof (SurveyType), surveyType));
        }
    }
}
