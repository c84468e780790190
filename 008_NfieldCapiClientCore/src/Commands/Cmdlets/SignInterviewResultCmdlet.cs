/*
 * Signs a stored interview result and saves it back. Execute looks up the result by interview id
 * and sets its interviewer id to the current user's. It then refreshes its para data from the para
 * data repository, signs it with the current user's signing key and writes it back through
 * UpdateResult.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Repositories;
    using TordeRia.Nfield.Models;
    using TordeRia.Nfield.Signing;
    using Ensure = TordeRia.Ensure;

    [CmdletDefinition(CmdletTokens.SignInterviewResult)]
    internal sealed class SignInterviewResultCmdlet : CmdletBase<SurveyInterviewIdParameters>
    {
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IDataSigner _dataSigner;
        private readonly ISurveyParaDataRepository _paraDataRepository;

        public SignInterviewResultCmdlet(
            IInterviewResultsRepository interviewResultsRepository,
            IDataSigner dataSigner,
            ISurveyParaDataRepository paraDataRepository)
        {
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(dataSigner, "dataSigner");
            Ensure.ArgumentNotNull(paraDataRepository, "paraDataRepository");
            _interviewResultsRepository = interviewResultsRepository;
            _dataSigner = dataSigner;
            _paraDataRepository = paraDataRepository;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        protected override void Execute(SurveyInterviewIdParameters parameters)
        {
            var interviewResult = _interviewResultsRepository.FindResultByInterviewId(parameters.InterviewId);

            // Ensure interviewer Id is correct
            interviewResult.InterviewerId = CurrentUser.Current.InterviewerId;

            interviewResult.UpdateParaData(_paraDataRepository);
            // Sign comes after both updates, so the result it signs already holds the current
            // interviewer id and the refreshed para data. UpdateResult then persists the signed
            // result, and any change made after Sign is not included in what was signed.
            interviewResult.Sign(_dataSigner, CurrentUser.Current.SigningKey);

            _interviewResultsRepository.UpdateResult(interviewResult);
        }
    }
}
