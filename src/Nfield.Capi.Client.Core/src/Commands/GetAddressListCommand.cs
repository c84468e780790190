/*
 * Returns every address of a sampling point as view models numbered in descending order. The
 * repository gets a callback that checks whether a stored interview result for each address has
 * resume data. The repository sequence is materialized with ToList so its count is known before
 * numbering and logging. Failures are logged and reported as an Error status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Logging;
using Serilog;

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
            _logger = logger.ForContext(this.GetType());
        }

        protected override void Execute(GetAddressListCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                var surveyId = parameter.SurveyId;
                var samplingPointId = parameter.SamplingPointId;
                var addressList = _addressesRepository.GetAddressesForSamplingPoint(surveyId, samplingPointId,
                    (resultAddressId, resultSamplingPointId, resultSurveyId) => _interviewResultsRepository.FindResultByAddressId(resultAddressId, resultSamplingPointId, resultSurveyId)?.ResumeData != null).ToList();
                _logger.WithCustomProperty("surveyId", surveyId)
                    .WithCustomProperty("AddressCount", addressList.Count).WithCustomProperty("samplingPointId", samplingPointId).Debug("Getting address list");
                // The numbered sequence is lazy, so ListNumber values are assigned only when the
                // consumer enumerates the result, after the log entry above is written.
                onComplete((CommandResult)new CommandResult<IEnumerable<AddressViewModel>>(NumberItems(addressList)));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetAddressListCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message)));
            }
        }

        /// <summary>
        /// Numbers run from Count down to 1 in list order. With three addresses, index 1 gives 3 -
        /// 1 + 1 = 3, then 2, then 1. An empty list yields nothing, and enumerating twice assigns
        /// the same numbers again.
        /// </summary>
        private static IEnumerable<AddressViewModel> NumberItems(IReadOnlyCollection<AddressViewModel> addresses)
        {
            var index = 1;
            foreach (var item in addresses)
            {
                item.ListNumber = addresses.Count - index++ + 1;
                yield return item;
            }
        }
    }
}
