/*
 * Returns every address of a survey's sampling point as an enumerable of AddressViewModel in a
 * CommandResult, each with a descending list number. The same resume-data callback as in the
 * single-address lookup tells the repository which addresses have a stored result with resume
 * data. The list is materialised before logging, so its count can be logged and then reused for
 * numbering. Failures are logged and returned as a ServerError result carrying the exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using Serilog;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetAddressList")]
    public class GetAddressListCommand : CommandBase<GetAddressListCommandParameter>
    {
        private readonly ILogger _logger;
        private readonly IAddressesRepository _addressesRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;

        public GetAddressListCommand(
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

        protected override void Execute(GetAddressListCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                var surveyId = parameter.SurveyId;
                var samplingPointId = parameter.SamplingPointId;

                // ToList forces the repository query and every callback call to run here, inside
                // the try block, and fixes the count that NumberItems relies on.
                var addresses = _addressesRepository.GetAddressesForSamplingPoint(surveyId, samplingPointId,
                        (a, sp, s) => _interviewResultsRepository.FindResultByAddressId(a, sp, s)?.ResumeData != null)
                    .ToList();

                _logger
                    .WithCustomProperty("SurveyId", surveyId)
                    .WithCustomProperty("AddressCount", addresses.Count)
                    .WithCustomProperty("SamplingPointId", samplingPointId)
                    .Debug("Getting address list");
               
                onComplete(new CommandResult<IEnumerable<AddressViewModel>>(NumberItems(addresses)));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetAddressListCommand exception");
                onComplete(new CommandResult(
                    new CommandStatus(CommandStatusCode.ServerError, ex.Message)));
            }
        }

        /// <summary>
        /// Numbers the addresses in reverse order: for three addresses, index 1, 2 and 3 gives
        /// ListNumber 3, 2 and 1. As an iterator, it assigns ListNumber only while the result is
        /// being enumerated, so the numbers appear on the models when the consumer walks the
        /// sequence, not when Execute returns.
        /// </summary>
        private static IEnumerable<AddressViewModel> NumberItems(IReadOnlyCollection<AddressViewModel> addresses)
        {
            var index = 1;
            foreach (var address in addresses)
            {
                address.ListNumber = addresses.Count - index + 1;
                yield return address;
                index++;
            }
        }
    }
}
