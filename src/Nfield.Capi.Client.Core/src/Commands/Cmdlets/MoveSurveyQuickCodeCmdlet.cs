/*
 * Moves a survey's ".qck" quick-code file through the survey writer.
 */
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("MoveSurveyQuickCode")]
	internal sealed class MoveSurveyQuickCodeCmdlet : CmdletBase<SurveyIdParameters>
	{
		private readonly ISurveyWriter _surveyWriter;

		public MoveSurveyQuickCodeCmdlet(ISurveyWriter surveyWriter)
		{
			Ensure.ArgumentNotNull(surveyWriter, "surveyWriter");
			_surveyWriter = surveyWriter;
		}

		protected override void Execute(SurveyIdParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");
			var surveyId = parameters.SurveyId;

			// The two-argument overload is used without a destination, so the target location is
			// decided inside the survey writer.
			_surveyWriter.MoveSurveyFile(surveyId, ".qck");
		}
	}
}
