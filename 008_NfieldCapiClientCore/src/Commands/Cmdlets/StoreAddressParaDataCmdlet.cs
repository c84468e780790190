/*
 * Saves address para data for the interview tied to an address. Execute finds the interview result
 * for the address, sampling point and survey. It gets the address para data by invoking another
 * cmdlet through the cmdlet invoker and stores it under the "Address" type.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Repositories;
    using TordeRia.Nfield.Models;
    using Ensure = TordeRia.Ensure;

    [CmdletDefinition(CmdletTokens.StoreAddressParaData)]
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
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(paraDataRepository, "paraDataRepository");
            _cmdletInvoker = cmdletInvoker;
            _interviewResultsRepository = interviewResultsRepository;
            _paraDataRepository = paraDataRepository;
        }

        protected override void Execute(StoreAddressParaDataParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            var interviewResult = this._interviewResultsRepository.FindResultByAddressId(parameters.AddressId, parameters.SamplingPointId, parameters.SurveyId);
            var data = this._cmdletInvoker.GetAddressParaData(parameters.AddressId, parameters.SamplingPointId, parameters.SurveyId);
            // The survey and interview ids come from the found result rather than the parameters,
            // so the data is filed under the interview id held by that result.
            _paraDataRepository.StoreParaData(interviewResult.SurveyId, interviewResult.InterviewId, "Address", data);
        }
    }
}
