/*
 * Captures a photo for an interview question. The target path comes from the path provider, built
 * from the survey, interview and question ids plus the photo manager's extension. The photo
 * manager then captures to that path using the current user's encryption key and the requested
 * quality.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using ClientData;
    using CommandParameters;
    using Media;
    using TordeRia;
    using Utilities;

    /// <summary>
    /// Command definition for capture photo command
    /// </summary>
    [CommandDefinition("CapturePhoto")]
    public class CapturePhotoCommand : CommandBase<CapturePhotoCommandParameter>
    {
        #region Attributes

        private readonly IPathProvider _pathProvider;
        private readonly ICapturePhotoManager _capturePhotoManager;

        #endregion Attributes

        #region Constructor

        public CapturePhotoCommand(IPathProvider pathProvider, ICapturePhotoManager capturePhotoManager)
        {
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(capturePhotoManager, "capturePhotoManager");

            _pathProvider = pathProvider;
            _capturePhotoManager = capturePhotoManager;
        }

        #endregion Constructor

        #region Public methods

        protected override void Execute(CapturePhotoCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            // Using the manager's own extension keeps the path consistent with the format it
            // reports.
            var mediaPath = _pathProvider.GetPathForCapturedMediaFile(parameter.SurveyId, parameter.InterviewId, parameter.QuestionId, _capturePhotoManager.FileExtension);
            _capturePhotoManager.CapturePhoto(mediaPath, CurrentUser.Current.EncryptionKey, parameter.PhotoQuality);

            // Ok is reported as soon as CapturePhoto returns; no result of the capture is checked
            // here.
            onComplete.Invoke(CommandResult.Ok);
        }

        #endregion Public methods
    }
}
