/*
 * Handles the DisplaySamplingPointImage command. It asks the sampling point repository for the
 * image file name of the given survey and sampling point, and builds the image's path under a
 * folder named for the survey. It converts that path to a file URL, shows the image in the image
 * viewer and reports Ok. Exceptions are not caught here and go to the caller.
 */
using System;
using System.IO;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("DisplaySamplingPointImage")]
    public class DisplaySamplingPointImageCommand : CommandBase<DisplaySamplingPointImageCommandParameter>
    {
        private readonly IImageViewer _imageViewer;
        private readonly IPathProvider _pathProvider;
        private readonly ISamplingPointsRepository _samplingPointsRepository;

        public DisplaySamplingPointImageCommand(IImageViewer imageViewer, IPathProvider pathProvider, ISamplingPointsRepository samplingPointsRepository)
        {
            Ensure.ArgumentNotNull(imageViewer, "imageViewer");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");

            _imageViewer = imageViewer;
            _pathProvider = pathProvider;
            _samplingPointsRepository = samplingPointsRepository;
        }

        protected override void Execute(DisplaySamplingPointImageCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            // The file name comes from the repository rather than the parameter, so the displayed
            // image depends on what is stored for this sampling point.
            var imageFileName = _samplingPointsRepository.FindSamplingPointImage(parameter.SurveyId, parameter.SamplingPointId);

            // For example, survey S1 with file a.jpg gives SamplingPointImagesPath/S1/a.jpg.
            // Path.Combine throws ArgumentNullException if any part is null, and a rooted file
            // name replaces the parts before it.
            var imageFilePath = Path.Combine(_pathProvider.SamplingPointImagesPath, parameter.SurveyId, imageFileName);
            var imageFileUrl = _pathProvider.ConvertToFileUrl(imageFilePath);

            _imageViewer.DisplayImage(imageFileUrl);

            onComplete(CommandResult.Ok);
        }
    }
}
