/*
 * Handles the CreateAddress command. It builds an address from the survey, sampling point and
 * details in the parameter, stores it and creates its interview result. It then records paradata,
 * signs the result and reports the new address id. Every step runs inside one try: a failure at
 * any point is reported to onComplete as ServerError with the exception message, and the steps
 * already done are not undone.
 */
using System;
using System.Diagnostics;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("CreateAddress")]
    public class CreateAddressCommand : CommandBase<CreateAddressCommandParameter>
    {
        private readonly ILogger _logger;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IAddressesRepository _addressesRepository;
        private readonly IInterviewResultsRepository _interviewResults;

        public CreateAddressCommand(ILogger logger, ICmdletInvoker cmdletInvoker, IAddressesRepository addressesRepository, IInterviewResultsRepository interviewResults)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(interviewResults, "interviewResults");

            _logger = logger.ForContext(GetType());
            _cmdletInvoker = cmdletInvoker;
            _addressesRepository = addressesRepository;
            _interviewResults = interviewResults;
        }

        protected override void Execute(CreateAddressCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                // AddedDate is taken in UTC. AddressId is not set here, so the id read below is
                // whatever the address holds after StoreAddress and CreateResultForAddress have
                // run.
                var address = new Address
                {
                    SurveyId = parameter.SurveyId,
                    SamplingPointId = parameter.SamplingPointId,
                    Details = parameter.Details,
                    AddedDate = DateTime.UtcNow
                };
                _addressesRepository.StoreAddress(address);

                _cmdletInvoker.CreateResultForAddress(address, true);
                
                // This lookup comes after CreateResultForAddress, so it runs once the interview
                // result for this address has been created; its InterviewId selects the result to
                // sign.
                var interviewResult = _interviewResults.FindResultByAddressId(address.AddressId, address.SamplingPointId, address.SurveyId);

                // store paradata assignment and interview signing
                _cmdletInvoker.StoreAddressParaData(address.AddressId, address.SamplingPointId, address.SurveyId);
                _cmdletInvoker.SignInterviewResult(address.SurveyId, interviewResult.InterviewId);

                _logger.WithCustomProperty("AddressId", address.AddressId).Debug("Added a new address");

                // The payload is the address id as a string, returned with status Ok through
                // CommandResult<string>.
                onComplete(new CommandResult<string>(address.AddressId));
            }
            catch (Exception e)
            {
                _logger.Error(e, "CreateAddressCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.ServerError, e.Message)));
            }
        }
    }
}
