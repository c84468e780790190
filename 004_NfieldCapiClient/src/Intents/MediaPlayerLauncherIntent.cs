/*
 * Wraps an explicit intent targeting MediaPlayerActivity, built from the application context so no
 * activity is needed to create it.
 */
namespace Nfield.Capi.Client.Intents
{
    using Android.App;
    using Android.Content;

    using Nfield.Capi.Client.Core.Android;

    using System.Diagnostics.CodeAnalysis;

    using Nfield.Capi.Client.Core.Extensions;

    using TordeRia.DependencyInjection;

    [Binding(typeof(IMediaPlayerLauncherIntent))]
    public class MediaPlayerLauncherIntent : IntentWrapper, IMediaPlayerLauncherIntent
    {
        /// <summary>
        /// The Intent goes to the base constructor and is not disposed here.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public MediaPlayerLauncherIntent()
            : base(new Intent(Application.Context, typeof(MediaPlayerActivity)))
        {
        }
    }
}
