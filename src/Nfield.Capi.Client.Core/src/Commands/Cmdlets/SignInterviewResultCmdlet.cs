/*
 * Completes a stored interview result. It loads the result by interview id, stamps the current
 * interviewer, refreshes its para data from the para data repository, signs it with the user's
 * signing key and writes it back. Signing runs after the interviewer and para data are set, so
 * both are on the result when it is signed.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Repositories;

using TordeRia;
using TordeRia.Nfield.Models;
using TordeRia.Nfield.Signing;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SignInterviewResult")]
    internal sealed class SignInterviewResultCmdlet : CmdletBase<SurveyInterviewIdParameters>
    {
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IDataSigner _dataSigner;
        private readonly ISurveyParaDataRepository _paraDataRepository;
        private readonly ICurrentUser _currentUser;

        public SignInterviewResultCmdlet(IInterviewResultsRepository interviewResultsRepository,
            IDataSigner dataSigner,
            ISurveyParaDataRepository paraDataRepository,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(interviewResultsRepository, nameof(interviewResultsRepository));
            Ensure.ArgumentNotNull(dataSigner, nameof(dataSigner));
            Ensure.ArgumentNotNull(paraDataRepository, nameof(paraDataRepository));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _interviewResultsRepository = interviewResultsRepository;
            _dataSigner = dataSigner;
            _paraDataRepository = paraDataRepository;
            _currentUser = currentUser;
        }

        protected override void Execute(SurveyInterviewIdParameters parameters)
        {
            // Looked up by interview id only; the survey id in the parameters is not used here.
            var interviewResult = _interviewResultsRepository.FindResultByInterviewId(parameters.InterviewId);

            interviewResult.InterviewerId = _currentUser.InterviewerId;
            interviewResult.UpdateParaData(_paraDataRepository);

            interviewResult.Sign(_dataSigner, _currentUser.GetSigningKey());

            // Writes the changed and signed result back to the repository.
            _interviewResultsRepository.UpdateResult(interviewResult);
        }
    }
}
