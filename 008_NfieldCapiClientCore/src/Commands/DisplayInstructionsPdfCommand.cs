/*
 * Handles the DisplayInstructionsPdf command by opening the survey's instructions PDF. The path is
 * the instructions folder plus the survey id with a .pdf extension. That path is turned into a
 * file URL for the PDF viewer, and then Ok is reported.
 */
using System;
using System.IO;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("DisplayInstructionsPdf")]
    public class DisplayInstructionsPdfCommand : CommandBase<DisplayInstructionsPdfCommandParameter>
    {
        private readonly IPdfViewer _pdfViewer;
        private readonly IPathProvider _pathProvider;

        public DisplayInstructionsPdfCommand(IPdfViewer pdfViewer, IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(pdfViewer, "pdfViewer");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");

            _pdfViewer = pdfViewer;
            _pathProvider = pathProvider;
        }

        protected override void Execute(DisplayInstructionsPdfCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            var surveyId = parameter.SurveyId;

            // For example, survey id S1 gives S1.pdf inside SurveyInstructionsPath. There is no
            // try/catch here, so exceptions from the path provider or the viewer go to the caller
            // instead of becoming a result.
            var instructionsFilePath = Path.Combine(_pathProvider.SurveyInstructionsPath, surveyId + ".pdf");
            var instructionsFileUrl = _pathProvider.ConvertToFileUrl(instructionsFilePath);

            _pdfViewer.DisplayPdf(instructionsFileUrl);

            // Ok is reported once DisplayPdf has returned.
            onComplete(CommandResult.Ok);
        }
    }
}
