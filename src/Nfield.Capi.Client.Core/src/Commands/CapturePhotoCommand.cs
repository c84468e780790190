/*
 * Takes a photo for a question. The target path is built from the survey, interview and question
 * ids with the photo manager's file extension. The photo manager is asked to capture at the
 * requested quality, and Ok is reported once that call returns.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Registered as "CapturePhoto".
    /// </summary>
    [CommandDefinition("CapturePhoto", false)]
    public class CapturePhotoCommand : CommandBase<CapturePhotoCommandParameter>
    {
        private readonly IPathProvider _pathProvider;
        private readonly ICapturePhotoManager _capturePhotoManager;
        private readonly ICurrentUser _currentUser;

        public CapturePhotoCommand(IPathProvider pathProvider, ICapturePhotoManager capturePhotoManager, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(capturePhotoManager, nameof(capturePhotoManager));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _pathProvider = pathProvider;
            _capturePhotoManager = capturePhotoManager;
            _currentUser = currentUser;
        }

        protected override void Execute(CapturePhotoCommandParameter parameter, System.Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, nameof(parameter));
            Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

            // Media paths come from the same provider method as audio capture and differ by the
            // extension the photo manager supplies.
            var path = _pathProvider.GetPathForCapturedMediaFile(parameter.SurveyId, parameter.InterviewId, parameter.QuestionId,
                _capturePhotoManager.FileExtension);

            _capturePhotoManager.CapturePhoto(path, parameter.PhotoQuality);

            onComplete(CommandResult.Ok);
        }
    }
}
