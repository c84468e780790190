/*
 * Removes a survey's interviewer instructions file by passing the survey id to the survey writer.
 * Nothing is returned, and any exception from the writer reaches the caller.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("DeleteInstructionsPdf")]
	internal sealed class DeleteInstructionsPdfCmdlet : CmdletBase<SurveyIdParameters>
	{
		private readonly ISurveyWriter _surveyWriter;

		public DeleteInstructionsPdfCmdlet(ISurveyWriter surveyWriter)
		{
			Ensure.ArgumentNotNull(surveyWriter, "surveyWriter");

			_surveyWriter = surveyWriter;
		}

		protected override void Execute(SurveyIdParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			var surveyId = parameters.SurveyId;
			_surveyWriter.DeleteInstructionsFile(surveyId);
		}
	}
}
