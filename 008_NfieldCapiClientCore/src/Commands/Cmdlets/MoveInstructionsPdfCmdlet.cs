/*
 * Moves a survey's instructions file, the one the survey writer finds by the .pdf extension, into
 * the folder the path provider gives as SurveyInstructionsPath.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("MoveInstructionsPdf")]
    internal sealed class MoveInstructionsPdfCmdlet : CmdletBase<SurveyIdParameters>
    {
        private readonly ISurveyWriter _surveyWriter;
        private readonly IPathProvider _pathProvider;

        public MoveInstructionsPdfCmdlet(ISurveyWriter surveyWriter, IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(surveyWriter, "surveyWriter");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");

            this._surveyWriter = surveyWriter;
            this._pathProvider = pathProvider;
        }

        protected override void Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            string surveyId = parameters.SurveyId;

            // The destination comes from the path provider rather than the parameters, so callers
            // choose only which survey's PDF moves.
            this._surveyWriter.MoveSurveyFile(surveyId, ".pdf", this._pathProvider.SurveyInstructionsPath);
        }
    }
}
