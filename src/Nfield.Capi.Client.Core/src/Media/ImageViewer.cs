/*
 * Opens an image file in another application through the environment functions. When the platform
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
    [Binding(typeof(IImageViewer))]
    public class ImageViewer : IImageViewer
    {
        private readonly ILogger _log;
        private readonly IDialogPlugin _dialogPlugin;
        private readonly IEnvironmentFuncs _environmentFuncs;

        public ImageViewer(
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
        public void DisplayImage(string path)
        {
            try
            {
                _environmentFuncs.OpenImage(path);
            }
            catch (Exception ex)
            {
                // The exception is recognised by its simple type name with an ordinal compare, so
                // a subclass with a different name is not matched. Any other exception is rethrown
                // by a bare throw, which keeps its stack trace.
                if (!ex.GetType().Name.Equals("ActivityNotFoundException", StringComparison.Ordinal))
                    throw;
                
                _log.Warning("No application available to view image");
                _dialogPlugin.ShowNoImageViewerAvailableDialog();
            }
        }
    }
}
