/*
 * Clears the modified state of one interview result by handing its survey and interview ids to the
 * interview results repository.
 */
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("MarkInterviewResultAsUnmodified")]
	internal sealed class MarkInterviewResultAsUnmodifiedCmdlet : CmdletBase<SurveyInterviewIdParameters>
	{
		private readonly IInterviewResultsRepository _interviewResultsRepository;

		public MarkInterviewResultAsUnmodifiedCmdlet(IInterviewResultsRepository interviewResultsRepository)
		{
			Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
			_interviewResultsRepository = interviewResultsRepository;
		}

		protected override void Execute(SurveyInterviewIdParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");
			// Both ids come from the same parameters object, which is null-checked first. The
			// repository decides what marking as unmodified means and what happens when no such
			// result exists.
			_interviewResultsRepository.MarkAsUnmodified(parameters.SurveyId, parameters.InterviewId);
		}
	}
}
