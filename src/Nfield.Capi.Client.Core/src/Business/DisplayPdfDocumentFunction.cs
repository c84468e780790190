/*
 * Opens a PDF through the injected viewer after checking that the path names a file ending in
 * .pdf, and reports whether it did.
 */
using Nfield.Capi.Client.Core.Media;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(IDisplayPdfDocumentFunction), Behavior = BindingBehavior.Singleton)]
    public class DisplayPdfDocumentFunction : IDisplayPdfDocumentFunction
    {
        private readonly ILogger _logger;
        private readonly IPdfViewer _pdfViewer;

        public DisplayPdfDocumentFunction(ILogger logger, IPdfViewer pdfViewer)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(pdfViewer, "pdfViewer");
            _logger = logger;
            _pdfViewer = pdfViewer;
        }

        public bool Execute(string parameter)
        {
            var pdfPath = parameter;
            var pdfFile = System.IO.Path.GetFileName(pdfPath);
            // The extension test ignores case, so "Guide.PDF" passes. "docs/" fails because its
            // file name part is empty, and "guide.txt" fails the extension test; both only log at
            // debug level and return false.
            if (pdfFile.IsNullOrEmpty() || !pdfFile.EndsWith(".pdf", System.StringComparison.OrdinalIgnoreCase))
            {
                _logger.Debug("DisplayPdfDocumentFunction: pdf was not found in document '" + pdfPath +
                              "', or the Pdf extension was not found");
                return false;
            }
            _pdfViewer.DisplayPdf(pdfPath);
            return true;
        }
    }
}
