/*
 * Handles the CreateAddress command. It builds a new address for a survey and sampling point,
 * stores it, creates an intermediate interview result for it, records address paradata and signs
 * that result. The reply depends on the survey type: surveys with quota selection get a view model
 * whose work package is the sampling point's quota as JSON, and others get only the new address
 * id. Exceptions raised inside the try are logged and reported as an Error result through
 * onComplete instead of being thrown.
 */
using TordeRia;
using TordeRia.Nfield;
using TordeRia.Json;
using TordeRia.Logging;
using Serilog;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Factories;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using System;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Registered as a synchronous command, so the processor resolves it as CommandBase and runs it
    /// through the synchronous paths.
    /// </summary>
    [CommandDefinition("CreateAddress", false)]
    public class CreateAddressCommand : CommandBase<CreateAddressCommandParameter>
    {
        private readonly ILogger _logger;

        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly  IAddressesRepository _addressesRepository;
        private readonly IInterviewResultsRepository _interviewResults;
        private readonly ISurveysRepository _surveysRepository;
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly IJsonConverter _jsonConverter;
        private readonly IAddressViewModelFactory _addressViewModelFactory;

        public CreateAddressCommand(ILogger logger, ICmdletInvoker cmdletInvoker, IAddressesRepository addressesRepository, IInterviewResultsRepository interviewResults, ISurveysRepository surveysRepository, ISamplingPointsRepository samplingPointsRepository, IJsonConverter jsonConverter, IAddressViewModelFactory addressViewModelFactory)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(interviewResults, "interviewResults");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(addressViewModelFactory, "addressViewModelFactory");

            _logger = logger.ForContext(GetType());
            _cmdletInvoker = cmdletInvoker;
            _addressesRepository = addressesRepository;
            _interviewResults = interviewResults;
            _surveysRepository = surveysRepository;
            _samplingPointsRepository = samplingPointsRepository;
            _jsonConverter = jsonConverter;
            _addressViewModelFactory = addressViewModelFactory;
        }

        /// <summary>
        /// The Ensure checks run outside the try, so a null parameter or callback throws to the
        /// caller instead of being reported through onComplete.
        /// </summary>
        protected override void Execute(CreateAddressCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            string surveyId = parameter.SurveyId;
            string samplingPointId = parameter.SamplingPointId;

            try
            {
                // AddedDate is taken in UTC at the moment the command runs, not from the
                // parameter.
                var address = new Address
                {
                    SurveyId = surveyId,
                    SamplingPointId = samplingPointId,
                    Details = parameter.Details,
                    AddedDate = DateTime.UtcNow
                };

                // Stored before anything else, because every later call identifies the address by
                // its AddressId, SamplingPointId and SurveyId.
                _addressesRepository.StoreAddress(address);

                // The result is created as intermediate, and it is looked up again below to obtain
                // its InterviewId.
                _cmdletInvoker.CreateResultForAddress(address, isIntermediate: true);

                // If no result is found, reading InterviewId below throws inside the try and is
                // reported as an Error.
                var result = _interviewResults.FindResultByAddressId(address.AddressId, address.SamplingPointId, address.SurveyId);

                // Create new address data
                _cmdletInvoker.StoreAddressParaData(address.AddressId, address.SamplingPointId, address.SurveyId);

                // Signed last, after the paradata has been stored for the same address.
                _cmdletInvoker.SignInterviewResult(address.SurveyId, result.InterviewId);

                _logger.WithCustomProperty("AddressId", address.AddressId).Debug("Added a new address");

                // Looked up by the parameter's surveyId; if FindSurvey returns null, the member
                // access throws and becomes an Error result.
                if (_surveysRepository.FindSurvey(surveyId).SurveyType.HasFeatures(SurveyFeatures.QuotaSelection))
                {
                    var samplingPoint = _samplingPointsRepository.FindSamplingPoint(surveyId, samplingPointId);
                    var addressAndQuotaViewModel = _addressViewModelFactory.CreateFrom(address);
                    // The sampling point's Quota is serialized to JSON and attached as the work
                    // package of the view model.
                    addressAndQuotaViewModel.WorkPackage = _jsonConverter.SerializeObject(samplingPoint.Quota, true);

                    // Callers read the payload with GetDataAs<AddressAndQuotaViewModel>, and
                    // asking for string on this result gives null.
                    onComplete(new CommandResult<AddressAndQuotaViewModel>(addressAndQuotaViewModel));
                }
                else
                {
                    // Without quota selection the payload is only the id string, readable with
                    // GetDataAs<string>.
                    onComplete(new CommandResult<string>(address.AddressId));
                }
            }
            catch (Exception ex)
            {
                // A failure after StoreAddress leaves the stored address in place, since nothing
                // here removes it.
                _logger.Error(ex, "CreateAddressCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message)));
            }
        }
    }
}
