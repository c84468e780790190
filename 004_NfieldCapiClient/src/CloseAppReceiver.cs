/*
 * When the broadcast arrives with a context, disposes the application's bootstrapper and then
 * kills the app's own process, so nothing after that call runs.
 */
using Android.Content;
using Android.OS;
using Nfield.Capi.Client.Core;


namespace Nfield.Capi.Client
{
    public class CloseAppReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (context == null)
                return;

            var theApplication = (TheApplication)context.ApplicationContext;
            theApplication.CapiClientAppBootstrapper.Dispose();
            Process.KillProcess(Process.MyPid());
        }
    }
}
