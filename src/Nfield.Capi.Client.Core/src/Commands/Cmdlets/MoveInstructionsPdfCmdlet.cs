/*
 * Moves a survey's instructions PDF into the instructions location by asking the survey writer to
 * move the survey's ".pdf" file there.
 */
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("MoveInstructionsPdf")]
	internal sealed class MoveInstructionsPdfCmdlet
		: CmdletBase<SurveyIdParameters>
	{
		private readonly ISurveyWriter _surveyWriter;
		private readonly IPathProvider _pathProvider;

		public MoveInstructionsPdfCmdlet(ISurveyWriter surveyWriter, IPathProvider pathProvider)
		{
			Ensure.ArgumentNotNull(surveyWriter, "surveyWriter");
			Ensure.ArgumentNotNull(pathProvider, "pathProvider");

			_surveyWriter = surveyWriter;
			_pathProvider = pathProvider;
		}

		protected override void Execute(SurveyIdParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");
			var surveyId = parameters.SurveyId;

			// The destination comes from the path provider's SurveyInstructionsPath. The
			// three-argument overload is used here, unlike the quick-code move, which passes no
			// destination.
			_surveyWriter.MoveSurveyFile(surveyId, ".pdf", _pathProvider.SurveyInstructionsPath);
		}
	}
}
