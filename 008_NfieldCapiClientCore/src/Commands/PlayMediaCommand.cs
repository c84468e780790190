/*
 * Plays a survey media file and reports how long it runs. Execute builds the file path from the
 * survey images folder, the survey id and the file name. It asks the media manager for the
 * duration, derives the MIME type from the path and then starts playback. If Play returns true,
 * the result is Ok with the duration as text in its message. Otherwise the result is the cancel
 * status.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using System.Globalization;
    using System.IO;

    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer;
    using Nfield.Capi.Client.Core.Media;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;
    using TordeRia.Logging;

    using Serilog;

    [CommandDefinition("PlayMedia")]
    public class PlayMediaCommand : CommandBase<PlayMediaCommandParameter>
    {
        private readonly IPathProvider _pathProvider;
        private readonly ILogger _log;
        private readonly IPlayMediaManager _playMediaManager;

        public PlayMediaCommand(IPlayMediaManager playMediaManager, IPathProvider pathProvider, ILogger log)
        {
            Ensure.ArgumentNotNull(playMediaManager, "playMediaManager");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(log, "log");

            _playMediaManager = playMediaManager;
            _pathProvider = pathProvider;
            _log = log.ForContext(this.GetType());
        }

        protected override void Execute(PlayMediaCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            // Logs the survey id and file name as structured properties before any path work, so
            // the request is recorded even if a later step throws.
            _log.WithCustomProperty("SurveyId", parameter.SurveyId).WithCustomProperty("Filename", parameter.FileName).Debug("Request to play media file");
             
            // For example, images path "/data/images", survey "s1" and file "a.mp3" combine to
            // "/data/images/s1/a.mp3".
            var fullPath = Path.Combine(_pathProvider.SurveyImagesPath, parameter.SurveyId, parameter.FileName);
            // The duration is read before playback starts, so it is computed even when Play later
            // returns false.
            var duration = _playMediaManager.GetMediaDuration(fullPath);
             
            var mimeType = MimeTypes.GetMimeType(fullPath);
             
            // Formatting with the invariant culture keeps the duration text the same whatever the
            // device's culture is.
            onComplete(_playMediaManager.Play(fullPath, mimeType) ? new CommandResult(new CommandStatus(CommandStatusCode.Ok, duration.ToString(CultureInfo.InvariantCulture))) : new CommandResult(CommandStatus.CancelStatus));
        }
    }
}
