using Android.Content;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Android;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.UI;
using Serilog;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(IPdfViewer))]
    public class PdfViewer : IPdfViewer
    {
        private readonly IDependencyResolver _dependencyResolver;
        private readonly ILogger _log;
        private readonly IDialogPlugin _dialogPlugin;

        public PdfViewer(IDependencyResolver dependencyResolver, ILogger log, IDialogPlugin dialogPlugin)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(dialogPlugin, "dialogPlugin");

            _dependencyResolver = dependencyResolver;
            _log = log.ForContext(GetType());
            _dialogPlugin = dialogPlugin;
        }

        /// <summary>
        /// Opens the PDF in an external app; nothing comes back to this one.
        /// </summary>
        public void DisplayPdf(string path)
        {
            var activityStarter = _dependencyResolver.Resolve<IActivityStarter>();
            var intent = _dependencyResolver.Resolve<IPdfViewerIntent>();

            intent.SetPath(path);

            try 
            {
                // No activity result required.
                activityStarter.StartActivity(intent, 0, null);
            }
            catch (ActivityNotFoundException)
            {
                // Without an app able to show PDFs the user gets a dialog instead of an exception.
                _log.Warning("No Application Available to View PDF");
                _dialogPlugin.ShowNoPdfViewerAvailableDialog();
            }
        }
    }
}
