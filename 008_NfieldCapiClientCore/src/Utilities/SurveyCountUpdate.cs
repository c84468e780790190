namespace Nfield.Capi.Client.Core.Utilities
{
    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Repositories;

    using TordeRia.DependencyInjection;
    using static TordeRia.Ensure;
    using TordeRia.Json;
    using TordeRia.Nfield;
    using TordeRia.Nfield.Models;
    using TordeRia.Nfield.Quota;

    using Newtonsoft.Json.Linq;
    using ClientData;

    /// <summary>
    /// Updates survey count(s)
    /// </summary>
    [Binding(typeof(ISurveyCountUpdate))]
    public class SurveyCountUpdate : ISurveyCountUpdate
    {
        /// <summary>
        /// Result code of a mid-survey screen-out.
        /// </summary>
        private const int MidSurveyScreenCode = 29;

        /// <summary>
        /// Result code of an approved complete interview.
        /// </summary>
        private const int CompleteApprovedCode = 18;

        /// <summary>
        /// Result code of an approved interrupted interview.
        /// </summary>
        private const int InterruptedApprovedCode = 104;

        /// <summary>
        /// The surveys repository
        /// </summary>
        private readonly ISurveysRepository _surveysRepository;

        /// <summary>
        /// The sampling points repository
        /// </summary>
        private readonly ISamplingPointsRepository _samplingPointsRepository;

        /// <summary>
        /// JSON converter
        /// </summary>
        private readonly IJsonConverter _jsonConverter;

        /// <summary>
        /// The quota provider
        /// </summary>
        private readonly IQuotaProvider _quotaProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="SurveyCountUpdate"/> class.
        /// </summary>
        /// <param name="surveysRepository">The surveys repository.</param>
        /// <param name="jsonConverter">The JSON converter.</param>
        /// <param name="quotaProvider">The quota provider.</param>
        /// <param name="samplingPointsRepository">The sampling point repository.</param>
        public SurveyCountUpdate(ISurveysRepository surveysRepository, IJsonConverter jsonConverter, IQuotaProvider quotaProvider, ISamplingPointsRepository samplingPointsRepository)
        {
            ArgumentNotNull(surveysRepository, "surveysRepository");
            ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            ArgumentNotNull(quotaProvider, "quotaProvider");
            ArgumentNotNull(jsonConverter, "jsonConverter");
            _surveysRepository = surveysRepository;
            _quotaProvider = quotaProvider;
            _samplingPointsRepository = samplingPointsRepository;
            _jsonConverter = jsonConverter;
        }

        /// <summary>
        /// Updates the survey count(s).
        /// </summary>
        /// <param name="interviewResult">The interview result.</param>
        /// <param name="survey">The survey.</param>
        /// <param name="isIncrement">true, if the count should be incremented, false otherwise.</param>
        public void UpdateSurveyCounts(InterviewResult interviewResult, Survey survey, bool isIncrement)
        {
            ArgumentNotNull(survey, "survey");
            ArgumentNotNull(interviewResult, "interviewResult");

            // A decrement undoes an earlier increment, so every branch must apply the same
            // modifier to the same counter.
            int modifier = isIncrement ? 1 : -1;

            if (interviewResult.IsTest)
            {
                survey.TestInterviews += modifier;
            }
            else
            {
                switch (interviewResult.Reason)
                {
                    // A mid-survey screen-out changes no counter.
                    case MidSurveyScreenCode:
                        break;
                    case CompleteApprovedCode:
                        survey.SuccessfulCount += modifier;
                        // Quota counts are changed only on increment. A decrement lowers
                        // SuccessfulCount but leaves the work-package quota unchanged.
                        if (!string.IsNullOrEmpty(interviewResult.QuotaLevels) && !string.IsNullOrEmpty(survey.WorkPackage) && isIncrement)
                        {
                            survey.WorkPackage = IncrementSuccessfulCount(survey, interviewResult.SamplingPointId, interviewResult.QuotaLevels, false) ?? survey.WorkPackage;
                        }

                        break;
                    case InterruptedApprovedCode:
                        survey.DroppedOutInterviews += modifier;
                        break;
                    default:
                        survey.UnsuccessfulCount += modifier;
                        break;
                }
            }

            // The survey is saved before the sampling point is updated. A failure after this line
            // leaves the survey counts saved but the sampling point counts unchanged.
            _surveysRepository.UpdateSurvey(survey);

            // Test interviews on anonymous surveys have no sampling point to update.
            if (interviewResult.IsTest && survey.SurveyType() == SurveyType.Anonymous)
            {
                return;
            }

            if (survey.SurveyType().HasFeatures(SurveyFeatures.Quota))
            {
                this.UpdateSamplingPointCounts(survey, interviewResult, isIncrement);
            }
        }

        /// <summary>
        /// Increments successful count for given survey and resturns update work package
        /// </summary>
        /// <param name="survey">
        /// The survey.
        /// </param>
        /// <param name="samplingPointId">
        /// The sampling point Id.
        /// </param>
        /// <param name="quotaLevels">
        /// The quota Levels.
        /// </param>
        /// <param name="markLevels">
        /// The mark Levels.
        /// </param>
        /// <returns>
        /// Updated String
        /// </returns>
        public string IncrementSuccessfulCount(Survey survey, string samplingPointId, string quotaLevels, bool markLevels)
        {
            // Adds 1 to successfulCount for each listed quota level id in the sampling point's
            // quota and returns the result as compact JSON. quotaLevels must be a JSON array of
            // strings, such as ["a","b"]. Null means no quota was found. An id listed twice is
            // counted twice.
            ArgumentNotNull(survey, "survey");
            string workpackge = this._quotaProvider.GetQuota(survey, samplingPointId);
            if (!string.IsNullOrEmpty(workpackge))
            {
                JObject jsonQuota = JObject.Parse(workpackge);
                foreach (string quotaLevelId in JArray.Parse(quotaLevels))
                {
                    CheckIncrementLevel(jsonQuota, quotaLevelId, markLevels);
                }

                return jsonQuota.ToString(Newtonsoft.Json.Formatting.None);
            }

            return null;
        }

        /// <summary>
        /// Updates the sampling point counts.
        /// </summary>
        /// <param name="survey">The survey.</param>
        /// <param name="interviewResult">The interview result.</param>
        /// <param name="isIncrement">true, if the count should be incremented, false otherwise.</param>
        private void UpdateSamplingPointCounts(Survey survey, InterviewResult interviewResult, bool isIncrement)
        {
            int modifier = isIncrement ? 1 : -1;

            // An unknown sampling point is skipped without error, after the survey counts have
            // already been saved.
            var samplingPoint = _samplingPointsRepository.FindSamplingPoint(survey.SurveyId, interviewResult.SamplingPointId);

            if (samplingPoint == null)
            {
                return;
            }

            if (interviewResult.IsTest)
            {
                samplingPoint.TestInterviews += modifier;
            }
            else
            {
                switch (interviewResult.Reason)
                {
                    case MidSurveyScreenCode:
                        break;
                    case CompleteApprovedCode:
                        samplingPoint.SuccessfulCount += modifier;
                        // As in the survey branch, an empty string counts as no levels. If
                        // IncrementSuccessfulCount returns null, the quota is kept.
                        if (!string.IsNullOrEmpty(interviewResult.QuotaLevels) && isIncrement)
                        {
                            var quota = IncrementSuccessfulCount(survey, interviewResult.SamplingPointId, interviewResult.QuotaLevels, false);
                            if (quota != null)
                            {
                                samplingPoint.Quota = _jsonConverter.DeserializeObject<QuotaLevel>(quota);
                            }
                        }

                        break;
                    case InterruptedApprovedCode:
                        samplingPoint.DroppedOutInterviews += modifier;
                        break;
                    default:
                        samplingPoint.UnsuccessfulCount += modifier;
                        break;
                }
            }
            
            _samplingPointsRepository.UpdateSamplingPoint(samplingPoint);
        }

        /// <summary>
        /// Checks and increment sucessfull count for quota
        /// </summary>
        /// <param name="jsonLevel">
        /// The json Level.
        /// </param>
        /// <param name="quotaId">
        /// The quota Id.
        /// </param>
        /// <param name="markLevels">
        /// The mark Levels.
        /// </param>
        /// <returns>
        /// Quota Result
        /// </returns>
        private static bool CheckIncrementLevel(JToken jsonLevel, string quotaId, bool markLevels)
        {
            // Returns true once the id has been found and incremented, which stops the search.
            // Only the first match is counted. A missing counter starts at 1.
            if ((string)jsonLevel[QuotaUtils.LevelIdName] == quotaId)
            {
                JToken successfulCount = jsonLevel[QuotaUtils.SuccessfulCountName];
                if (successfulCount == null)
                {
                    jsonLevel[QuotaUtils.SuccessfulCountName] = 1;
                }
                else
                {
                    jsonLevel[QuotaUtils.SuccessfulCountName] = (int)successfulCount + 1;
                }

                if (markLevels)
                {
                    // When asked, the level is also marked as counted, so the same interview is
                    // not counted twice later.
                    jsonLevel["quotaCounted"] = true;
                }

                return true;
            }

            return TordeRia.Nfield.Quota.QuotaJson.ProcessSublevels(jsonLevel, attribute => { }, level => CheckIncrementLevel(level, quotaId, markLevels), () => { });
        }
    }
}
