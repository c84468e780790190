/*
 * Builds the domain's survey list, ordered by survey name, with per-survey progress, sync state, a
 * blocked flag and, for some types, an aggregated appointment. Execute loads the surveys and the
 * interviewer's blocked list in one guarded step. It then builds each survey inside its own try
 * block, so a survey that fails is logged and left out while the rest are still returned.
 * CreateSurveyItem attaches a local instructions PDF when one exists and computes targets. Basic
 * surveys read their targets from the work package JSON; other types sum the quotas of their
 * sampling points.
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
    using Newtonsoft.Json.Linq;
    using Serilog;
    using System.IO;
    using Utilities;
    using Nfield.Capi.Client.Core.Extensions;

    [Binding(typeof (IGetSurveysFunction), Behavior = BindingBehavior.Transient)]
    public class GetSurveysFunction : IGetSurveysFunction
    {
        private readonly ILogger _logger;
        private readonly ISurveysRepository _surveysRepository;
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly IAddressesRepository _addressesRepository;
        private readonly ISyncHistoryRepository _syncHistoryRepository;
        private readonly IPathProvider _pathProvider;
        private readonly ISettingsManager _settingsManager;
        private readonly ICurrentUser _currentUser;

        public GetSurveysFunction(
            ILogger logger,
            ISurveysRepository surveysRepository,
            ISamplingPointsRepository samplingPointsRepository,
            IAddressesRepository addressesRepository,
            ISyncHistoryRepository syncHistoryRepository,
            IPathProvider pathProvider,
            ISettingsManager settingsManager,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _logger = logger.ForContext(GetType());
            _surveysRepository = surveysRepository;
            _samplingPointsRepository = samplingPointsRepository;
            _addressesRepository = addressesRepository;
            _syncHistoryRepository = syncHistoryRepository;
            _pathProvider = pathProvider;
            _settingsManager = settingsManager;
            _currentUser = currentUser;
        }

        public IEnumerable<SurveyItem> Execute()
        {
            var retVal = new List<SurveyItem>();

            IEnumerable<Survey> allSurveys;

            IEnumerable<KeyValuePair<string, string>> blockedSurveys;

            try
            {
                // OrderBy is deferred, so the surveys are sorted once for the debug log below and
                // again when the loop enumerates them.
                allSurveys = _surveysRepository.FindSurveysForDomain().OrderBy(s => s.SurveyName);

                // Left as a deferred filter, so the interviewer check runs again for every survey
                // in the loop.
                blockedSurveys = _settingsManager.GetBlockedSurveys().Where(bs => bs.Key == _currentUser.InterviewerId);

                _logger.Debug("GetSurveysFunction - SurveyList: " + JsonConvert.SerializeObject(allSurveys));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetSurveysFunction exception");
                // If loading fails, the still-empty list is returned.
                return retVal;
            }

            foreach (var survey in allSurveys)
            {
                try
                {
                    var samplingPointsList = new List<SamplingPoint>();

                    DateTime? aggregatedAppointment = null;
                    // Basic surveys load no sampling points because their counts come from the
                    // work package; a type not listed here also gets no sampling points.
                    switch (survey.SurveyType)
                    {
                        case SurveyType.Advanced:
                            samplingPointsList.AddRange(_samplingPointsRepository.GetSamplingPoints(survey.SurveyId)
                                .ToList());
                            break;
                        case SurveyType.EuroBarometer:
                        case SurveyType.EuroBarometerAdvanced:
                            samplingPointsList.AddRange(_samplingPointsRepository.GetSamplingPoints(survey.SurveyId)
                                .ToList());
                            // Only the EuroBarometer types get an aggregated appointment; for all
                            // other types it stays null.
                            aggregatedAppointment = _addressesRepository.GetAppointmentForSurvey(survey.SurveyId);
                            break;
                        case SurveyType.Basic:
                            break;
                    }

                    // Unlike a sampling point, a survey matches a blocked entry by its SurveyId
                    // alone.
                    var isBlocked = blockedSurveys.Where(bs => bs.Value == survey.SurveyId).Any();

                    retVal.Add(CreateSurveyItem(survey, samplingPointsList, aggregatedAppointment, isBlocked));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "GetSurveysFunction exception");
                }
            }
            return retVal;
        }

        private SurveyItem CreateSurveyItem(Survey survey, List<SamplingPoint> samplingPointsList, DateTime? aggregatedAppointment, bool isBlocked)
        {
            // The PDF path is set only for sampling-point surveys and only when the file exists.
            // It overwrites InstructionsPdfAccessUrl on the passed Survey before the SurveyItem is
            // built from it.
            if (survey.IsSamplingPointsSurvey())
            {
                // Set from local folder
                var fileName = Path.Combine(_pathProvider.SurveyInstructionsPath, survey.SurveyId + ".pdf");
                if (File.Exists(fileName))
                {
                    survey.InstructionsPdfAccessUrl = fileName;
                }
            }

            var currentSurvey = new SurveyItem(survey);

            int total = 0;
            int successful = 0;

            // The work package is checked through the SurveyItem but parsed from the Survey. A
            // package without "successfulCount" leaves both counts at 0; when it is present,
            // "target" is read as well. For example, {"successfulCount":12,"target":40} gives
            // TotalToDo 28. Malformed JSON throws here, and the per-survey catch in Execute drops
            // the survey.
            if (survey.SurveyType.Equals(SurveyType.Basic))
            {
                if (!string.IsNullOrEmpty(currentSurvey.WorkPackage))
                {
                    var obj = JObject.Parse(survey.WorkPackage);

                    var successfulCount = obj["successfulCount"];

                    if (successfulCount != null)
                    {
                        successful = (int)successfulCount;
                        total = obj["target"].Value<int>();
                    }
                }
            }
            else
            {
                // Points with no target or a target of 0 are skipped entirely, including their
                // successful counts. Targets of 30 (10 done), 0 (5 done) and none give a total of
                // 30 and a TotalToDo of 20.
                foreach (var sp in samplingPointsList)
                {
                    if (sp.Quota.Target.HasValue)
                    {
                        if (sp.Quota.Target.Value != 0)
                        {
                            total += sp.Quota.Target.Value;
                            successful += sp.Quota.SuccessfulCount;
                        }
                    }
                }
            }

            // The time and type of the last sync come from this record, while IsLastSyncSuccessful
            // below is taken from the survey itself.
            var lastSync = survey.GetLastSync(_syncHistoryRepository, _currentUser);

            currentSurvey.SyncInfo = new SyncInfo()
            {
                ToSyncSuccessful = survey.SuccessfulCount,
                ToSyncUnsuccessful = survey.UnsuccessfulCount,
                ToSyncDroppedOutInterviews = survey.DroppedOutInterviews,
                ToSyncTestInterviews = survey.TestInterviews,
                TotalTarget = total,
                TotalToDo = Math.Max(0, total - successful),
                LastSync = lastSync?.LastSynchronization,
                LastSyncType = lastSync?.SyncType ?? 0,
                IsLastSyncSuccessful = survey.IsLastSyncSuccessful
            };

            currentSurvey.AggregatedAppointment = aggregatedAppointment;

            currentSurvey.IsBlocked = isBlocked;

            return currentSurvey;
        }
    }
}
