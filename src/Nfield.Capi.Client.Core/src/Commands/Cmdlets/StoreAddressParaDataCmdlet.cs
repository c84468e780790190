/*
 * Saves an address's para data against the interview result for that address. The result is found
 * by address, sampling point and survey, the para data comes from the cmdlet invoker, and it is
 * stored under the "Address" type.
 */
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Repositories;

using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("StoreAddressParaData")]
    internal sealed class StoreAddressParaDataCmdlet : CmdletBase<StoreAddressParaDataParameters>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly ISurveyParaDataRepository _paraDataRepository;

        public StoreAddressParaDataCmdlet(
            ICmdletInvoker cmdletInvoker,
            IInterviewResultsRepository interviewResultsRepository,
            ISurveyParaDataRepository paraDataRepository)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(interviewResultsRepository, nameof(interviewResultsRepository));
            Ensure.ArgumentNotNull(paraDataRepository, nameof(paraDataRepository));

            _cmdletInvoker = cmdletInvoker;
            _interviewResultsRepository = interviewResultsRepository;
            _paraDataRepository = paraDataRepository;
        }

        protected override void Execute(StoreAddressParaDataParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            // The result supplies the survey and interview ids used for storing, so a result must
            // exist for this address.
            var result = _interviewResultsRepository.FindResultByAddressId(parameters.AddressId,
                parameters.SamplingPointId, parameters.SurveyId);

            // Reads the para data with the same three ids used to find the result.
            var addressParaData = _cmdletInvoker.GetAddressParaData(parameters.AddressId,
                parameters.SamplingPointId, parameters.SurveyId);

            // Keyed by the result's own survey and interview ids, not by the parameter values.
            _paraDataRepository.StoreParaData(result.SurveyId, result.InterviewId, "Address", addressParaData);
        }
    }
}
