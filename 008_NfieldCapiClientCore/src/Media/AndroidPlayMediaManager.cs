/*
 * Shows media files through an injected player UI and reports the end of playback to the page
 * script. Play accepts only MIME types that begin with video/ or audio/, ignoring case, and logs
 * which kind it is. It then passes the path and type to the UI. Any other type is logged as an
 * error, nothing is shown, and Play returns false. The constructor subscribes to the UI's
 * MediaCompleted event, and each completion runs a MediaPlayer.mediaEnded script call with no
 * arguments through the evaluate plugin. Duration lookups go straight to the helper.
 */
namespace Nfield.Capi.Client.Core.Media
{
    using System;
    using System.Globalization;
    using System.IO;

    using Nfield.Capi.Client.Core.Plugins;
    using Nfield.Capi.Client.Core.UI;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;

    using Serilog;

    [Binding(typeof(IPlayMediaManager))]
    internal class AndroidPlayMediaManager : IPlayMediaManager
    {
        private readonly ILogger _log;
        private readonly IEvaluatePlugin _evalPlugin;
        private readonly IMediaPlayerUI _mediaPlayerUi;
        private readonly IMediaPlayerHelper _mediaPlayerHelper;

        public AndroidPlayMediaManager(
            ILogger log,
            IEvaluatePlugin evalPlugin,
            IMediaPlayerUI mediaPlayerUi,
            IMediaPlayerHelper mediaPlayerHelper)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(evalPlugin, "evalPlugin");
            Ensure.ArgumentNotNull(mediaPlayerUi, "mediaPlayerUi");
            Ensure.ArgumentNotNull(mediaPlayerHelper, "mediaPlayerHelper");

            // Log entries from this instance carry its concrete type as their source context.
            this._log = log.ForContext(this.GetType());
            this._evalPlugin = evalPlugin;
            this._mediaPlayerUi = mediaPlayerUi;
            // Subscribed once and never removed, so this instance handles every completion the UI
            // raises for as long as both exist.
            this._mediaPlayerUi.MediaCompleted += this.OnMediaEnded;

            this._mediaPlayerHelper = mediaPlayerHelper;
        }

        public bool Play(string mediaPath, string mimeType)
        {
            Ensure.ArgumentNotNullOrEmptyString(mediaPath, "mediaPath");
            Ensure.ArgumentNotNullOrEmptyString(mimeType, "mimeType");

            // Only the file name goes into the log entries below, not the full path.
            var filename = Path.GetFileName(mediaPath);

            if (mimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
            {
                this._log.WithCustomProperty("Filename", filename).Debug("Creating VideoPlayer");
            }
            else if (mimeType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase))
            {
                this._log.WithCustomProperty("Filename", filename).Debug("Creating AudioPlayer");
            }
            else
            {
                this._log.WithCustomProperty("Filename", filename)
                    .WithCustomProperty("MimeType", mimeType)
                    .Error("Unsupported mime-type");
                return false;
            }

            this._mediaPlayerUi.Show(mediaPath, mimeType);

            return true;
        }

        public int GetMediaDuration(string mediaPath)
        {
            return this._mediaPlayerHelper.MediaDuration(mediaPath);
        }

        private void OnMediaEnded(object sender, EventArgs e)
        {
            this.InvokeCallback("MediaPlayer.mediaEnded", string.Empty);
        }

        private void InvokeCallback(string methodName, string parameters)
        {
            // The parameters are inserted as is between the parentheses, so they must already be
            // valid script text. For example, MediaPlayer.mediaEnded with an empty string becomes
            // the prefix followed by MediaPlayer.mediaEnded();.
            string script = string.Format(CultureInfo.InvariantCulture, "NFIELD.CLIENT.{0}({1});", methodName, parameters);
            this._evalPlugin.ExecuteScript(script);
        }
    }
}
