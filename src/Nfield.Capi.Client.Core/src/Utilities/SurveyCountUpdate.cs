/*
 * Keeps the interview counters of a survey and of its sampling point in step with an interview
 * result that is added or taken back. UpdateSurveyCounts adjusts and saves the survey, then calls
 * UpdateSamplingPointCounts when the survey uses sampling points. For a successful interview with
 * quota levels, IncrementSuccessfulCount reads the quota JSON from the quota provider and raises
 * successfulCount on each listed level. The updated JSON then replaces the survey work package or
 * the sampling point quota.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield.Models;
using Nfield.Capi.Client.Core.ClientData;
using Newtonsoft.Json;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia.Nfield;
using TordeRia.Nfield.Quota;
using QuotaLevel = Nfield.Capi.Client.Core.ClientData.QuotaLevel;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(ISurveyCountUpdate))]
    public class SurveyCountUpdate : ISurveyCountUpdate
    {
        private readonly ISurveysRepository _surveysRepository;
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly IResponseCodeManager _responseCodeManager;
        private readonly IJsonConverter _jsonConverter;
        private readonly IQuotaProvider _quotaProvider;
        
        public SurveyCountUpdate(ISurveysRepository surveysRepository, IJsonConverter jsonConverter, IQuotaProvider quotaProvider, ISamplingPointsRepository samplingPointsRepository, IResponseCodeManager responseCodeManager)
        {
            Ensure.ArgumentNotNull(surveysRepository, nameof(surveysRepository));
            Ensure.ArgumentNotNull(samplingPointsRepository, nameof(samplingPointsRepository));
            Ensure.ArgumentNotNull(quotaProvider, nameof(quotaProvider));
            Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));
            Ensure.ArgumentNotNull(responseCodeManager, nameof(responseCodeManager));

            _surveysRepository = surveysRepository;
            _quotaProvider = quotaProvider;
            _samplingPointsRepository = samplingPointsRepository;
            _responseCodeManager = responseCodeManager;
            _jsonConverter = jsonConverter;
        }

        /// <summary>
        /// isIncrement false applies the same counters with -1. Quota successfulCount values are
        /// only raised, so a decrement leaves the quota as it is.
        /// </summary>
        public void UpdateSurveyCounts(InterviewResult interviewResult, Survey survey, bool isIncrement)
        {
            Ensure.ArgumentNotNull(survey, nameof(survey));
            Ensure.ArgumentNotNull(interviewResult, nameof(interviewResult));

            var increment = isIncrement ? 1 : -1;

            if (interviewResult.IsTest)
            {
                survey.TestInterviews += increment;
            }
            else
            {
                // Appointments change no counter. Any other code counts as unsuccessful unless the
                // survey or domain response code definitions say it allows an appointment.
                switch (interviewResult.Reason)
                {
                    case (int)TordeRia.Nfield.InterviewEngine.SystemResponseCode.Appointment:
                        break;
                    case (int)SystemResponseCode.Successful:
                        survey.SuccessfulCount += increment;

                        if (!string.IsNullOrEmpty(interviewResult.QuotaLevels) && !string.IsNullOrEmpty(survey.WorkPackage) && isIncrement)
                        {
                            // When the quota provider has no data, IncrementSuccessfulCount
                            // returns null and the old work package stays.
                            survey.WorkPackage = IncrementSuccessfulCount(survey, interviewResult.SamplingPointId, interviewResult.QuotaLevels, false) ?? survey.WorkPackage;
                        }
                        break;
                    case (int)SystemResponseCode.Abandoned:
                        survey.DroppedOutInterviews += increment;
                        break;
                    default:
                        if (!_responseCodeManager.ResponseCodeAllowsAppointment(survey.SurveyId, interviewResult.Reason))
                            survey.UnsuccessfulCount += increment;
                        break;
                }
            }
            _surveysRepository.UpdateSurvey(survey);

            // The survey is already saved here. Sampling point counts are skipped for a test
            // interview when the survey has sampling point targets, for a survey without sampling
            // points, and for a result without a sampling point id.
            if ((interviewResult.IsTest && survey.SurveyType.HasFeatures(SurveyFeatures.SamplingPointTarget)) ||
                (!survey.SurveyType.HasFeatures(SurveyFeatures.SamplingPoints) || interviewResult.SamplingPointId == null))
                return;

            UpdateSamplingPointCounts(survey, interviewResult, isIncrement);
        }

        /// <summary>
        /// quotaLevels must be a JSON array of string ids. For example, ["a","b"] with a at 2 and b
        /// without successfulCount returns JSON with a at 3 and b at 1. An id listed twice is
        /// counted twice, and an id matching no level changes nothing. markLevels also sets
        /// quotaCounted on each counted level.
        /// </summary>
        public string IncrementSuccessfulCount(Survey survey, string samplingPointId, string quotaLevels, bool markLevels)
        {
            Ensure.ArgumentNotNull(survey, nameof(survey));

            var quotaData = _quotaProvider.GetQuota(survey, samplingPointId);

            if (!string.IsNullOrEmpty(quotaData))
            {
                var jsonQuotaLevels = Newtonsoft.Json.Linq.JObject.Parse(quotaData);
                var levels = Newtonsoft.Json.Linq.JArray.Parse(quotaLevels);

                foreach (string level in levels)
                {
                    CheckIncrementLevel(jsonQuotaLevels, level, markLevels);
                }

                return jsonQuotaLevels.ToString(Formatting.None);
            }
            return null;
        }

        private void UpdateSamplingPointCounts(Survey survey, InterviewResult interviewResult, bool isIncrement)
        {
            var increment = isIncrement ? 1 : -1;
            // An unknown sampling point is neither counted nor saved.
            var sp = _samplingPointsRepository.FindSamplingPoint(survey.SurveyId, interviewResult.SamplingPointId);

            if (sp == null)
            {
                return;
            }

            if (interviewResult.IsTest)
            {
                sp.TestInterviews += increment;
            }
            else
            {
                switch (interviewResult.Reason)
                {
                    case (int)TordeRia.Nfield.InterviewEngine.SystemResponseCode.Appointment:
                        break;
                    case (int)SystemResponseCode.Successful:
                        sp.SuccessfulCount += increment;
                        if (!string.IsNullOrEmpty(interviewResult.QuotaLevels) && isIncrement)
                        {
                            // IncrementSuccessfulCount returns null when there is no quota data, and
                            // the quota is then kept.
                            var quota = IncrementSuccessfulCount(survey, interviewResult.SamplingPointId, interviewResult.QuotaLevels, false);
                            if (quota != null)
                            {
                                sp.Quota = _jsonConverter.DeserializeObject<QuotaLevel>(quota);
                            }
                        }
                        break;
                    case (int)SystemResponseCode.Abandoned:
                        sp.DroppedOutInterviews += increment;
                        break;
                    default:
                        if (!_responseCodeManager.ResponseCodeAllowsAppointment(survey.SurveyId, interviewResult.Reason))
                            sp.UnsuccessfulCount += increment;
                        break;
                }
            }
            _samplingPointsRepository.UpdateSamplingPoint(sp);
        }

        /// <summary>
        /// On a matching id, successfulCount becomes 1 if missing or is raised by one, and nothing
        /// below this level is searched. Otherwise the descent is left to
        /// QuotaJson.ProcessSublevels, with no-op actions and a predicate that repeats this check
        /// on each sublevel.
        /// </summary>
        private static bool CheckIncrementLevel(Newtonsoft.Json.Linq.JToken jsonLevel, string quotaId, bool markLevel)
        {
            if (((string)jsonLevel[QuotaUtils.LevelIdName]) == quotaId)
            {
                var successCount = jsonLevel[QuotaUtils.SuccessfulCountName];
                if (successCount == null)
                {
                    jsonLevel[QuotaUtils.SuccessfulCountName] = 1;
                }
                else
                {
                    jsonLevel[QuotaUtils.SuccessfulCountName] = (int)successCount + 1;
                }
                if (markLevel)
                {
                    jsonLevel["quotaCounted"] = true;
                }
                return true;
            }

            return QuotaJson.ProcessSublevels(
                jsonLevel,
                attribute => { },
                level => CheckIncrementLevel(level, quotaId, markLevel),  // Recursive call
                () => { });
        }
    }
}
