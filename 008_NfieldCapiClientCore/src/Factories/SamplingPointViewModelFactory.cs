/*
 * Builds a SamplingPointViewModel for one sampling point, and the shape of the model depends on
 * the survey type that the survey settings repository holds for the point's survey. Advanced
 * surveys get the point's name, id and serialized quota as the work package, with the address
 * count set to -1. EuroBarometer surveys start from that same model and then overwrite the address
 * count and set the aggregated appointment date from the addresses repository. Every other survey
 * type makes CreateFrom throw InvalidDataException, so callers must only pass points that belong
 * to those two types.
 */
namespace Nfield.Capi.Client.Core.Factories
{
    using System;
    using System.IO;
    using System.Linq;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Json;
    using TordeRia.Nfield;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Repositories;
    using Model;

    [Binding(typeof(ISamplingPointViewModelFactory))]
    internal class SamplingPointViewModelFactory : ISamplingPointViewModelFactory
    {
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly IAddressesRepository _addressesRepository;
        private readonly IJsonConverter _jsonConverter;

        public SamplingPointViewModelFactory(
            ISurveySettingsRepository surveySettingsRepository,
            IAddressesRepository addressesRepository,
            IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");

            this._surveySettingsRepository = surveySettingsRepository;
            this._addressesRepository = addressesRepository;
            this._jsonConverter = jsonConverter;
        }

        public SamplingPointViewModel CreateFrom(SamplingPoint samplingPoint)
        {
            Ensure.ArgumentNotNull(samplingPoint, "samplingPoint");

            // The type comes from the settings repository using the point's SurveyId, so a point
            // whose survey has no stored settings gets whatever type that repository returns for
            // an unknown id.
            var surveyType = this._surveySettingsRepository.GetSurveyType(samplingPoint.SurveyId);

            switch (surveyType)
            {
                case SurveyType.Advanced:
                    return this.CreateAdvancedViewModelFrom(samplingPoint);
                case SurveyType.EuroBarometer:
                    return this.CreateJalmetecViewModelFrom(samplingPoint);
                // Basic surveys and any other value land here, so sampling points are only
                // supported for Advanced and EuroBarometer.
                default:
                    throw new InvalidDataException("Survey type for associated survey does not support sampling points.");
            }
        }

        /// <summary>
        /// Sets NumberOfAddresses to -1, which marks the count as not computed; the EuroBarometer
        /// path replaces it with a real count.
        /// </summary>
        private SamplingPointViewModel CreateAdvancedViewModelFrom(SamplingPoint samplingPoint)
        {
            return new SamplingPointViewModel
                {
                    Name = samplingPoint.Name,
                    SamplingPointId = samplingPoint.SamplingPointId,
                    WorkPackage = this._jsonConverter.SerializeObject(samplingPoint.Quota, true),
                    NumberOfAddresses = -1
                };
        }

        private SamplingPointViewModel CreateJalmetecViewModelFrom(SamplingPoint samplingPoint)
        {
            // Reuses the Advanced model so name, id and work package are filled the same way for
            // both types; only the address-related fields differ.
            var viewModel = this.CreateAdvancedViewModelFrom(samplingPoint);

            // The predicate accepts every address, so Count returns all addresses the repository
            // holds for this survey and sampling point. For example, 12 stored addresses give
            // NumberOfAddresses 12 in place of -1.
            viewModel.NumberOfAddresses = this._addressesRepository
                                              .GetAddressesForSamplingPoint(
                                                  samplingPoint.SurveyId,
                                                  samplingPoint.SamplingPointId,
                                                  (a, sp, s) => true)
                                              .Count();

            viewModel.AggregatedAppointmentDate = this._addressesRepository.GetAppointmentForSamplingPoint(
                samplingPoint.SurveyId,
                samplingPoint.SamplingPointId);

            return viewModel;
        }
    }
}
