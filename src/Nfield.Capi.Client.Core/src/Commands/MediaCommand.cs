/*
 * Starts media playback, playback with capture, or an alignment run through the media manager,
 * after initialising it with the whole parameter. On success the result carries the media duration
 * as an invariant-culture string. A failed start or an unknown action yields a cancel status
 * instead.
 */
using TordeRia;
using System;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.CommandParameters;
using Serilog;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("PlayMedia")]
	public class MediaCommand : CommandBase<MediaCommandParameter>
	{
		public string CaptureFileExtension { get; set; }
		private ILogger Log { get; }
		private IMediaManager MediaManager { get; }
		public MediaCommand(IMediaManager mediaManager, ILogger log)
		{
			Ensure.ArgumentNotNull(log, "log");
			Ensure.ArgumentNotNull(mediaManager, "mediaManager");

			Log = log.ForContext(GetType());
			MediaManager = mediaManager;
		}

		protected override void Execute(MediaCommandParameter parameter, Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(parameter, "parameter");
			Ensure.ArgumentNotNull(onComplete, "onComplete");

			Log.WithCustomProperty("FileName", parameter.FileName).Debug("Request to play media file");

			var result = false;
			// The duration is only read for the two play actions, so a successful alignment
			// reports "0".
			var duration = 0;

			// Init receives the full parameter before any duration query or start call in the
			// switch below.
			MediaManager.Init(parameter);

			switch (parameter.Action)
			{
				case MediaCommandParameter.MediaAction.Play:
					duration = MediaManager.GetMediaDuration();
					result = MediaManager.Start();
					break;
				case MediaCommandParameter.MediaAction.PlayAndCapture:
					duration = MediaManager.GetMediaDuration();
					result = MediaManager.StartWithCapture();
					break;
				case MediaCommandParameter.MediaAction.Alignment:
					result = MediaManager.StartAlignment();
					break;
				// An unknown action leaves result false, so the caller receives the cancel status.
				default:
					Log.WithCustomProperty("Action", parameter.Action).Debug("Unknown command");
					break;
			}

			onComplete.Invoke(result
				? new CommandResult<string>(duration.ToString(System.Globalization.CultureInfo.InvariantCulture))
				: new CommandResult(CommandStatus.CancelStatus));
		}
	}
}
