/*
 * Looks up a single address for a survey and sampling point and returns it as an AddressViewModel
 * inside a CommandResult. The repository is given a callback that reports, for any address,
 * whether a stored interview result for it carries resume data. Any exception from the lookup or
 * the logging is logged and reported to the caller as a ServerError result with the exception
 * message, instead of being thrown.
 */
using System;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetAddress")]
    public class GetAddressCommand : CommandBase<GetAddressCommandParameter>
    {
        private readonly ILogger _logger;
        private readonly IAddressesRepository _addressesRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;

        public GetAddressCommand(
            ILogger logger, 
            IAddressesRepository addressesRepository,
            IInterviewResultsRepository interviewResultsRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");

            _interviewResultsRepository = interviewResultsRepository;
            _addressesRepository = addressesRepository;
            _logger = logger.ForContext(GetType());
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

                // The callback returns false when no result is found, because the null-conditional
                // yields null and null != null is false; it returns true only for a result whose
                // ResumeData is set.
                var address = _addressesRepository
                    .FindAddress(addressId, samplingPointId, surveyId, 
                        (a, sp, s) => _interviewResultsRepository.FindResultByAddressId(a, sp, s)?.ResumeData != null);
                
                // The log reads address.AddressId, so a null address ends up in the catch block
                // and is reported as a ServerError.
                _logger
                    .WithCustomProperty("SurveyId", surveyId)
                    .WithCustomProperty("AddressId", address.AddressId)
                    .Debug("Received address from repository");
                
                onComplete(new CommandResult<AddressViewModel>(address));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetAddressCommand exception");
                onComplete(new CommandResult(
                    new CommandStatus(CommandStatusCode.ServerError, ex.Message)));
            }
        }
    }
}
