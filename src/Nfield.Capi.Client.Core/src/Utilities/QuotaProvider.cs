/*
 * Returns the quota text for a survey. For surveys with the sampling points feature, it serializes
 * the given sampling point's quota to JSON. Otherwise it returns the survey's work package when
 * set, or else an empty string.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Utilities
{
    [BindingAttribute(typeof(IQuotaProvider))]
    public class QuotaProvider : IQuotaProvider
    {
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly IJsonConverter _jsonConverter;

        public QuotaProvider(
            ISamplingPointsRepository samplingPointsRepository,
            IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(samplingPointsRepository, nameof(samplingPointsRepository));
            Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));

            _samplingPointsRepository = samplingPointsRepository;
            _jsonConverter = jsonConverter;
        }

        public string GetQuota(Survey survey, string samplingPointId)
        {
            Ensure.ArgumentNotNull(survey, nameof(survey));

            if (survey.SurveyType.HasFeatures(SurveyFeatures.SamplingPoints))
            {
                // Sampling-point surveys with no point chosen return an empty string without a
                // repository lookup.
                if (string.IsNullOrEmpty(samplingPointId))
                {
                    return string.Empty;
                }
                var samplingPoint = _samplingPointsRepository.FindSamplingPoint(survey.SurveyId, samplingPointId);
                return _jsonConverter.SerializeObject(samplingPoint.Quota, true);
            }
            // Other surveys return WorkPackage exactly as stored, with no serialization.
            if (!string.IsNullOrEmpty(survey.WorkPackage))
            {
                return survey.WorkPackage;
            }
            return string.Empty;
        }
    }
}
