/*
 * Loads one address as a view model. For surveys with the quota selection feature, it adds the
 * sampling point's quota level serialized as a work package. The address lookup gets a callback
 * that tells, for a given address, whether a stored interview result with resume data exists. A
 * missing result counts as false through the null-conditional. onComplete receives an
 * AddressAndQuotaViewModel result for quota selection surveys and an AddressViewModel result
 * otherwise. Any exception is logged and returned as an Error status carrying its message.
 */
using System;
using System.Linq;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Factories;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Json;
using TordeRia.Nfield;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetAddress")]
    public class GetAddressCommand : CommandBase<GetAddressCommandParameter>
    {
        private readonly ILogger _logger;
        private readonly IAddressesRepository _addressesRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly ISurveysRepository _surveysRepository;
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly IJsonConverter _jsonConverter;

        private readonly IAddressViewModelFactory _addressViewModelFactory;

        public GetAddressCommand(
            ILogger logger,
            IAddressesRepository addressesRepository,
            IInterviewResultsRepository interviewResultsRepository,
            ISurveysRepository surveysRepository,
            ISamplingPointsRepository samplingPointsRepository,
            IJsonConverter jsonConverter,
            IAddressViewModelFactory addressViewModelFactory)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(addressViewModelFactory, "addressViewModelFactory");

            _interviewResultsRepository = interviewResultsRepository;
            _addressesRepository = addressesRepository;
            _logger = logger.ForContext(this.GetType());
            _surveysRepository = surveysRepository;
            _samplingPointsRepository = samplingPointsRepository;
            _jsonConverter = jsonConverter;
            _addressViewModelFactory = addressViewModelFactory;
        }

        protected override void Execute(GetAddressCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                var addressId = parameter.AddressId;
                var samplingPointId = parameter.SamplingPointId;
                var surveyId = parameter.SurveyId;
                // The callback uses the IDs it is called with, not the captured addressId,
                // samplingPointId and surveyId.
                var anyResponseCodeAllowsAppointment = _addressesRepository.FindAddress(addressId, samplingPointId, surveyId,
                    (resultAddressId, resultSamplingPointId, resultSurveyId) => _interviewResultsRepository.FindResultByAddressId(resultAddressId, resultSamplingPointId, resultSurveyId)?.ResumeData != null);

                // If FindAddress returns null, reading AddressId here throws and the command ends
                // with the Error status.
                _logger.WithCustomProperty("surveyId", surveyId).WithCustomProperty("AddressId", anyResponseCodeAllowsAppointment.AddressId).Debug("Received address from repository");

                CommandResult result;
                var survey = _surveysRepository.FindSurvey(surveyId);
                // FindSurvey's result is dereferenced directly, so an unknown survey also ends in
                // the error branch.
                if (survey.SurveyType.HasFeatures(SurveyFeatures.QuotaSelection))
                {
                    var quotaLevel = _samplingPointsRepository.FindSamplingPoint(surveyId, samplingPointId).Quota;
                    // The plain view model is converted through the factory. That new object, not
                    // the original, receives the WorkPackage and is returned.
                    var anyResponseCodeAllowsAppointmentAndQuotaViewModel = _addressViewModelFactory.CreateFrom(anyResponseCodeAllowsAppointment);

                    var sampleData = _addressesRepository.GetAddressSampleData(addressId, samplingPointId, surveyId);
                    // Pre-selection runs only when there is at least one sample data entry. Null
                    // or empty sample data leaves the quota level as loaded.
                    if (sampleData != null && sampleData.Any())
                    {
                        QuotaUtils.PreSelectQuota(quotaLevel, sampleData.ToList());
                    }

                    // Serialization comes after pre-selection, so any change PreSelectQuota makes
                    // to quotaLevel reaches the WorkPackage. Moving this line earlier would drop
                    // such changes.
                    anyResponseCodeAllowsAppointmentAndQuotaViewModel.WorkPackage = _jsonConverter.SerializeObject(quotaLevel, true);

                    result = new CommandResult<AddressAndQuotaViewModel>(anyResponseCodeAllowsAppointmentAndQuotaViewModel);
                }
                else
                {
                    // Surveys without quota selection get the repository's address view model back
                    // unchanged.
                    result = new CommandResult<AddressViewModel>(anyResponseCodeAllowsAppointment);
                }

                onComplete(result);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetAddressCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message)));
            }
        }
    }
}
