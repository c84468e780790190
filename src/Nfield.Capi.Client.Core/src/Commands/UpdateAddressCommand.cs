/*
 * Replaces the Details of one stored address, found by address, sampling point and survey id, and
 * saves it again. The outcome goes to onComplete: Ok on success, or an Error status carrying the
 * exception message when the lookup or save throws.
 */
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using Serilog;
using Serilog.Context;

namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using CommandParameters;
    using TordeRia.Logging;

    [CommandDefinition(CommandNames.UpdateAddress)]
    public class UpdateAddressCommand : CommandBase<UpdateAddressCommandParameter>
    {
        private readonly ILogger _logger;
        private readonly IAddressesRepository _addressesRepository;

        public UpdateAddressCommand(ILogger logger, IAddressesRepository addressesRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");

            _addressesRepository = addressesRepository;
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(UpdateAddressCommandParameter parameter, Action<CommandResult> onComplete)
        {
            // These checks run before the try, so a null argument throws to the caller instead of
            // producing an Error result.
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                // A null address from the repository makes the next line throw, which the catch
                // turns into an Error result.
                var address = _addressesRepository.GetAddress(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);
                address.Details = parameter.Details;
                _addressesRepository.UpdateAddress(address);

                // The parameter's properties are attached to the debug log entry.
                _logger.WithCustomObjectProperties(parameter).Debug("Updated an address");
                onComplete(new CommandResult(CommandStatus.OkStatus));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "UpdateAddressCommand exception");
                // The exception message becomes the status text handed to the caller.
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message)));
            }

        }
    }
}
