/*
 * Drives audio recording and playback for a question. The media file path is built from the
 * survey, interview and question ids plus the audio manager's file extension. The requested action
 * string is then dispatched to the audio manager. Every call reports Ok, including unknown
 * actions, which are only logged.
 */
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Registered as "CaptureAudio".
    /// </summary>
    [CommandDefinition("CaptureAudio", false)]
    public class CaptureAudioCommand : CommandBase<CaptureAudioCommandParameter>
    {
        private readonly ILogger _log;
        private readonly IPathProvider _pathProvider;
        private readonly IAudioManager _audioManager;

        public CaptureAudioCommand(ILogger log, IPathProvider pathProvider, IAudioManager audioManager)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(audioManager, nameof(audioManager));

            _log = log.ForContext(GetType());
            _pathProvider = pathProvider;
            _audioManager = audioManager;
        }

        protected override void Execute(CaptureAudioCommandParameter parameter, System.Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, nameof(parameter));
            Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

            // The path is built for every action, even the stop actions that do not use it, so
            // record, play and clear for one question all address the same file.
            var path = _pathProvider.GetPathForCapturedMediaFile(parameter.SurveyId, parameter.InterviewId, parameter.QuestionId,
                _audioManager.FileExtension);

            _log.WithCustomProperty("mediaPath", path)
                .WithCustomProperty("SurveyId", parameter.SurveyId)
                .WithCustomProperty("InterviewId", parameter.InterviewId)
                .Debug("executing capture audio");

            // Action names are matched exactly and case-sensitively, so "Start" falls through to
            // the default branch.
            switch (parameter.Action)
            {
                case "start":
                    // Duration is only used when starting a recording.
                    _audioManager.StartRecording(path, parameter.Duration);
                    break;
                case "stoprecord":
                    _audioManager.StopRecording();
                    break;
                case "stopplay":
                    _audioManager.StopPlayback();
                    break;
                case "play":
                    _audioManager.StartPlayback(path);
                    break;
                case "clear":
                    _audioManager.ClearAudio(path);
                    break;
                default:
                    // An unrecognised action is logged at debug level and does not change the
                    // result.
                    _log.WithCustomProperty("Action", parameter.Action).Debug("Unknown command");
                    break;
            }

            // Ok is reported right after the audio manager call returns.
            onComplete(CommandResult.Ok);
        }
    }
}
