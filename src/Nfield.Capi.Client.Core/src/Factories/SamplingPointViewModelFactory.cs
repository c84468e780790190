/*
 * Turns a SamplingPoint into a SamplingPointViewModel whose content depends on the survey type
 * held in survey settings. All supported types start from one base model with name, id and the
 * quota serialized to JSON as WorkPackage. The EuroBarometer types then query the addresses
 * repository for the address count and the aggregated appointment. Survey types that have no
 * sampling points end in an InvalidDataException.
 */
using System;
using System.IO;
using System.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Factories
{
    [Binding(typeof(ISamplingPointViewModelFactory))]
    internal class SamplingPointViewModelFactory : ISamplingPointViewModelFactory
    {
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly IAddressesRepository _addressesRepository;
        private readonly IJsonConverter _jsonConverter;

        /// <summary>
        /// All three dependencies are required; a null one fails at construction instead of at
        /// first use.
        /// </summary>
        public SamplingPointViewModelFactory(ISurveySettingsRepository surveySettingsRepository, IAddressesRepository addressesRepository, IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(surveySettingsRepository, nameof(surveySettingsRepository));
            Ensure.ArgumentNotNull(addressesRepository, nameof(addressesRepository));
            Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));

            _surveySettingsRepository = surveySettingsRepository;
            _addressesRepository = addressesRepository;
            _jsonConverter = jsonConverter;
        }

        public SamplingPointViewModel CreateFrom(SamplingPoint samplingPoint)
        {
            Ensure.ArgumentNotNull(samplingPoint, nameof(samplingPoint));

            // The type comes from the survey settings stored for the point's SurveyId, not from
            // the sampling point itself.
            var surveyType = _surveySettingsRepository.GetSurveyType(samplingPoint.SurveyId);
            switch (surveyType)
            {
                case SurveyType.Advanced:
                    return CreateAdvancedViewModelFrom(samplingPoint);
                case SurveyType.EuroBarometerAdvanced:
                    return CreateEuroBarometerAdvancedViewModelFrom(samplingPoint);
                case SurveyType.EuroBarometer:
                    return CreateEurobarometerViewModelFrom(samplingPoint);
            }
            
            // Reached for any type not handled above; Basic surveys, for example, end here.
            throw new InvalidDataException("Survey type for associated survey does not support sampling points.");
        }

        /// <summary>
        /// EuroBarometerAdvanced points get exactly the same model as EuroBarometer points.
        /// </summary>
        private SamplingPointViewModel CreateEuroBarometerAdvancedViewModelFrom(SamplingPoint samplingPoint)
        {
            return CreateEurobarometerViewModelFrom(samplingPoint);
        }
        
        private SamplingPointViewModel CreateAdvancedViewModelFrom(SamplingPoint samplingPoint)
        {
            // NumberOfAddresses starts at -1; only the EuroBarometer path replaces it with a real
            // count, so Advanced points carry -1.
            return new SamplingPointViewModel
                   {
                       Name = samplingPoint.Name,
                       SamplingPointId = samplingPoint.SamplingPointId,
                       WorkPackage = _jsonConverter.SerializeObject(samplingPoint.Quota, true),
                       NumberOfAddresses = -1
                   };
        }

        private SamplingPointViewModel CreateEurobarometerViewModelFrom(SamplingPoint samplingPoint)
        {
            var model = CreateAdvancedViewModelFrom(samplingPoint);

            // The predicate accepts every address, so the count covers all addresses returned for
            // this survey and sampling point.
            model.NumberOfAddresses = _addressesRepository
                .GetAddressesForSamplingPoint(samplingPoint.SurveyId, samplingPoint.SamplingPointId, (a,sp,s) => true)
                .Count();

            // Besides the count, EuroBarometer points carry the appointment the addresses
            // repository aggregates for the sampling point.
            model.AggregatedAppointmentDate = _addressesRepository.GetAppointmentForSamplingPoint(samplingPoint.SurveyId, samplingPoint.SamplingPointId);

            return model;
        }
    }
}
