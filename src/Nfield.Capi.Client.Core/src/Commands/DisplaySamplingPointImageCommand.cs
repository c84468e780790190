/*
 * Shows the image attached to a sampling point. The repository supplies the image file name, and
 * the file is expected in a per-survey subfolder of the sampling point images folder.
 */
using System;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("DisplaySamplingPointImage")]
    public class DisplaySamplingPointImageCommand : CommandBase<DisplaySamplingPointImageCommandParameter>
    {
        private readonly IImageViewer _imageViewer;
        private readonly IPathProvider _pathProvider;
        private readonly ISamplingPointsRepository _samplingPointsRepository;

        public DisplaySamplingPointImageCommand(
            IImageViewer imageViewer, 
            IPathProvider pathProvider, 
            ISamplingPointsRepository samplingPointsRepository)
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

            var imageFileName = _samplingPointsRepository.FindSamplingPointImage(parameter.SurveyId, parameter.SamplingPointId);
            // The path is built from the images folder, then SurveyId, then the file name. For
            // example, survey "S1" and file "a.jpg" give images/S1/a.jpg. A null file name makes
            // Path.Combine throw, and with no try/catch that exception leaves Execute without
            // calling onComplete.
            var filePath = System.IO.Path.Combine(_pathProvider.SamplingPointImagesPath, parameter.SurveyId, imageFileName);
            _imageViewer.DisplayImage(filePath);
            onComplete(CommandResult.Ok);
        }
    }
}
