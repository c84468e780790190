/*
 * Shows an image through the injected viewer when the given path has a file name part, and reports
 * whether it did.
 */
using Nfield.Capi.Client.Core.Media;
using TordeRia;
using TordeRia.DependencyInjection;
using System.IO;
using Serilog;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(IDisplayImageFunction), Behavior = BindingBehavior.Singleton)]
    public class DisplayImageFunction : IDisplayImageFunction
    {
        private readonly ILogger _logger;
        private readonly IImageViewer _imageViewer;

        public DisplayImageFunction(ILogger logger, IImageViewer imageViewer)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(imageViewer, "imageViewer");
            _logger = logger;
            _imageViewer = imageViewer;
        }

        public bool Execute(string parameter)
        {
            var imagePath = parameter;
            // Path.GetFileName returns empty for a path ending in a separator, such as "media/",
            // so a folder path is refused; the file's existence and type are not checked.
            if (Path.GetFileName(imagePath).IsNullOrEmpty())
            {
                _logger.Debug("DisplayImageFunction: image was not found in document '" + imagePath + "'");
                return false;
            }
            _imageViewer.DisplayImage(imagePath);
            return true;
        }
    }
}
