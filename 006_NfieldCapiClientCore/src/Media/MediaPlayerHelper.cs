using System.IO;
using Android.Media;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(IMediaPlayerHelper), Behavior = BindingBehavior.Singleton)]
    public class MediaPlayerHelper : IMediaPlayerHelper
    {
        private readonly ILogger _log;

        public MediaPlayerHelper(ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");
            _log = log.ForContext(GetType());
        }

        /// <summary>
        /// Returns the length in milliseconds, or 0 when the file cannot be read as media.
        /// </summary>
        public int MediaDuration(string mediaPath)
        {
            int duration;
            using (var mediaPlayer = new MediaPlayer())
            {
                try
                {
                    mediaPlayer.SetDataSource(mediaPath);
                    mediaPlayer.Prepare();
                    duration = mediaPlayer.Duration;

                    _log.Debug("The duration of '{0}' is {1}ms", Path.GetFileName(mediaPath), duration);
                }
                catch (Java.IO.IOException ex)
                {
                    _log.Warning("Error getting media duration: {0}", ex);
                    duration = 0;
                }
                finally
                {
                    mediaPlayer.Release();
                }
            }
            return duration;
        }
    }
}
