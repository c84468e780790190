/*
 * Builds notifications for a given channel, creating that channel with default importance and
 * private lock-screen visibility the first time it is requested. The builder returned to callers
 * already carries the service title and small icon, and it is also kept as the helper's most
 * recent builder.
 */
using Android.App;
using Android.Content;
using Java.Lang;
using Nfield.Capi.Client.Forms.Resources;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client
{
    public class NotificationHelper : ContextWrapper
    {
        private Notification.Builder _builder;

        public const string PrimaryChannel = "capi_client_channel";

        public NotificationHelper(Context context) : base(context)
        {
            Ensure.ArgumentNotNull(context, "context");
            _ = DependencyResolverProvider.Current;
        }

        private void CreateChannel(string channelName)
        {
            // The argument becomes the channel id, while every channel created here shares the
            // same user-visible name.
            using (var channel = new NotificationChannel(channelName,
                "Nfield Capi",
                NotificationImportance.Default))
            {
                // Private visibility shows the notification on a secure lock screen but hides its
                // content.
                channel.LockscreenVisibility = NotificationVisibility.Private;
                var manager = (NotificationManager)GetSystemService(NotificationService);
                manager.CreateNotificationChannel(channel);
            }
        }

        public override sealed Object GetSystemService(string name)
        {
            return base.GetSystemService(name);
        }

        public Notification.Builder NancyServiceNotification(string channel)
        {
            var manager = (NotificationManager)GetSystemService(NotificationService);
            // The lookup means CreateChannel is reached only for an id the system does not know
            // yet.
            if (manager.GetNotificationChannel(channel) == null)
            {
                CreateChannel(channel);
            }
            // Each call replaces _builder with a fresh builder bound to the requested channel on
            // the application context.
            _builder = new Notification.Builder(ApplicationContext, channel);
            _builder.SetContentTitle(StringResources.service_title);
            _builder.SetSmallIcon(Resource.Drawable.logo_splashscreen);

            return _builder;
        }
    }
}
