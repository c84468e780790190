/*
 * Resolves which PDF to show and hands its path to the PDF viewer. A named document is looked up
 * in the survey images folder, and without a name the survey's own instructions file is used.
 */
using System;
using IOPath = System.IO.Path;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("DisplayPdfDocument")]
    public class DisplayPdfDocumentCommand : CommandBase<DisplayPdfDocumentCommandParameter>
    {
        private readonly IPdfViewer _pdfViewer;
        private readonly IPathProvider _pathProvider;

        public DisplayPdfDocumentCommand(IPdfViewer pdfViewer, IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(pdfViewer, "pdfViewer");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            _pdfViewer = pdfViewer;
            _pathProvider = pathProvider;
        }

        protected override void Execute(DisplayPdfDocumentCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            string filePath;
            if (!parameter.DocumentName.IsNullOrEmpty())
            {
                // GetFileName drops any directory part, so only a bare file name is joined to the
                // images folder. For example, "docs/Guide.PDF" becomes "Guide.PDF", which passes
                // the case-insensitive extension check.
                var documentName = IOPath.GetFileName(parameter.DocumentName);
                if (documentName.IsNullOrEmpty() || !documentName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    // A name that is empty after stripping, or that does not end in .pdf, reports
                    // Cancel and shows nothing.
                    onComplete(CommandResult.Cancel);
                    return;
                }

                filePath = IOPath.Combine(_pathProvider.SurveyImagesPath, documentName);
            }
            else
            {
                // The instructions file is named after the survey ID, so survey "S1" maps to
                // "S1.pdf" in the instructions folder.
                filePath = IOPath.Combine(_pathProvider.SurveyInstructionsPath, parameter.SurveyId + ".pdf");
            }

            _pdfViewer.DisplayPdf(filePath);
            onComplete(CommandResult.Ok);
        }
    }
}
