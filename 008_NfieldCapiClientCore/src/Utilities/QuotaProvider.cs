/*
 * Chooses an interview's quota JSON from the survey type. It returns a sampling point's serialized
 * quota, the survey's work package, or an empty string.
 */
using System;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield;
using TordeRia.Nfield.Quota;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(IQuotaProvider))]
    public class QuotaProvider : IQuotaProvider
    {
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly IJsonConverter _jsonConverter;

        public QuotaProvider(ISamplingPointsRepository samplingPointsRepository, IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");

            _samplingPointsRepository = samplingPointsRepository;
            _jsonConverter = jsonConverter;
        }

        public string GetQuota (Survey survey, string samplingPointId)
        {
            Ensure.ArgumentNotNull(survey, "survey");

            // Runs first, so a prefilled-sampling survey without a sampling point id gets an empty
            // string before any later branch is tried.
            if(survey.SurveyType() == SurveyType.PrefilledSampling && String.IsNullOrEmpty(samplingPointId)) {
                return string.Empty;
            }

            if(survey.SurveyType().HasFeatures(SurveyFeatures.IsSelectSamplingPoint)) {
                // Here a missing id throws instead of returning empty. The found sampling point's
                // Quota is serialized to a string.
                Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");
                SamplingPoint sp = _samplingPointsRepository.FindSamplingPoint(survey.SurveyId, samplingPointId);
                return _jsonConverter.SerializeObject(sp.Quota, true);
            }

            if(!string.IsNullOrEmpty(survey.WorkPackage)) {
                // Otherwise the work package is returned exactly as stored, with no parsing.
                return survey.WorkPackage;
            }

            return string.Empty;
        }
    }
}
