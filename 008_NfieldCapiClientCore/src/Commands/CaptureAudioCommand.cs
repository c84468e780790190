/*
 * Sends the audio action named in the parameter to the audio manager: start recording, stop
 * recording, stop playback, play, or clear. The media file path is built from the survey,
 * interview and question ids plus the audio manager's own file extension. Every action for the
 * same ids therefore uses the path the provider returns for them. Recording and playback also
 * receive the current user's encryption key.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using ClientData;
    using CommandParameters;
    using TordeRia.Logging;
    using Media;
    using TordeRia;
    using Serilog;
    using Utilities;

    [CommandDefinition("CaptureAudio")]
    public class CaptureAudioCommand : CommandBase<CaptureAudioCommandParameter>
    {
        #region Attributes

        private readonly ILogger _log;
        private readonly IPathProvider _pathProvider;
        private readonly IAudioManager _audioManager;

        #endregion Attributes

        #region Constructor

        public CaptureAudioCommand(ILogger log, IPathProvider pathProvider, IAudioManager audioManager)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(audioManager, "audioManager");

            _log = log.ForContext(GetType());
            _pathProvider = pathProvider;
            _audioManager = audioManager;
        }

        #endregion Constructor

        #region Public methods

        protected override void Execute(CaptureAudioCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            // The extension comes from the audio manager, so the path carries the extension that
            // manager reports.
            var fileExtension = _audioManager.FileExtension;
            var mediafile = _pathProvider.GetPathForCapturedMediaFile(parameter.SurveyId, parameter.InterviewId, parameter.QuestionId, fileExtension);

            // The path and ids are logged at debug level for every action, including unknown ones.
            _log.WithCustomProperty("MediaPath", mediafile).WithCustomProperty("SurveyId", parameter.SurveyId).WithCustomProperty("InterviewId", parameter.InterviewId).Debug("executing capture audio");
            // Action names are matched exactly and case-sensitively. For example, "Start" does not
            // match "start" and falls to the default branch.
            switch (parameter.Action)
            {
                case "start":
                    // The requested duration is passed through unchanged; this method applies no
                    // limit to it.
                    _audioManager.StartRecording(mediafile, parameter.Duration, CurrentUser.Current.EncryptionKey);
                    break;
                case "stoprecord":
                    _audioManager.StopRecording();
                    break;
                case "stopplay":
                    _audioManager.StopPlayback();
                    break;
                case "play":
                    _audioManager.StartPlayback(mediafile, CurrentUser.Current.EncryptionKey);
                    break;
                case "clear":
                    _audioManager.ClearAudio(mediafile);
                    break;
                default:
                    // An unrecognised action is only logged and has no other effect.
                    _log.WithCustomProperty("Action", parameter.Action).Debug("Unknown command");
                    break;
            }

            // Ok is reported for every action, even an unknown one, once the manager call has
            // returned.
            onComplete.Invoke(CommandResult.Ok);
        }

        #endregion Public methods
    }
}
