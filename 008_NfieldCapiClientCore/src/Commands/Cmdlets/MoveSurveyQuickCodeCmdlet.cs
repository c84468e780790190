/*
 * Moves a survey's .qck file through the survey writer, selected by survey ID and that extension.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("MoveSurveyQuickCode")]
    internal sealed class MoveSurveyQuickCodeCmdlet : CmdletBase<SurveyIdParameters>
    {
        private readonly ISurveyWriter _surveyWriter;

        public MoveSurveyQuickCodeCmdlet(ISurveyWriter surveyWriter)
        {
            Ensure.ArgumentNotNull(surveyWriter, "surveyWriter");

            this._surveyWriter = surveyWriter;
        }

        protected override void Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            string surveyId = parameters.SurveyId;

            // Unlike the PDF move, no destination folder is given; passing null leaves the target
            // to MoveSurveyFile's own handling of a null path.
            this._surveyWriter.MoveSurveyFile(surveyId, ".qck", null);
        }
    }
}
