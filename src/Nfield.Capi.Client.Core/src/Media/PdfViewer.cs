/*
 * Opens a PDF file in another application through the environment functions. When the platform
 * reports that no application can handle it, it logs a warning and shows a dialog instead of
 * failing.
 */
using System;
using System.Security;
using TordeRia;
using Nfield.Capi.Client.Core.Plugins;
using TordeRia.DependencyInjection;
using Serilog;
using Nfield.Capi.Client.Core.FormsInterfaces;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(IPdfViewer))]
    public class PdfViewer : IPdfViewer
    {
        private readonly ILogger _log;
        private readonly IDialogPlugin _dialogPlugin;
        private readonly IEnvironmentFuncs _environmentFuncs;

        public PdfViewer(
            ILogger log, 
            IDialogPlugin dialogPlugin,
            IEnvironmentFuncs environmentFuncs)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(dialogPlugin, "dialogPlugin");
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");

            _log = log.ForContext(GetType());
            _dialogPlugin = dialogPlugin;
            _environmentFuncs = environmentFuncs;
        }

        [SecurityCritical]
        public void DisplayPdf(string path)
        {
            try
            {
                _environmentFuncs.OpenPdf(path);
            }
            catch (Exception ex)
            {
                // The exception is recognised by its simple type name with an ordinal compare, so
                // a subclass with a different name is not matched. Any other exception is rethrown
                // by a bare throw, which keeps its stack trace.
                if (!ex.GetType().Name.Equals("ActivityNotFoundException", StringComparison.Ordinal))
                    throw;
                
                _log.Warning("No Application Available to View PDF");
                _dialogPlugin.ShowNoPdfViewerAvailableDialog();
            }
        }
    }
}
