/*
 * Forwards a survey ID and an interview ID to the interview results repository so that the
 * matching result is marked as unmodified.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("MarkInterviewResultAsUnmodified")]
    internal sealed class MarkInterviewResultAsUnmodifiedCmdlet : CmdletBase<SurveyInterviewIdParameters>
    {
        private readonly IInterviewResultsRepository _interviewResultsRepository;

        public MarkInterviewResultAsUnmodifiedCmdlet(IInterviewResultsRepository interviewResultsRepository)
        {
            this._interviewResultsRepository = interviewResultsRepository;
        }

        protected override void Execute(SurveyInterviewIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            // Both IDs are passed as given; any check that they exist is left to the repository.
            this._interviewResultsRepository.MarkAsUnmodified(parameters.SurveyId, parameters.InterviewId);
        }
    }
}
