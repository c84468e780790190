/*
 * Detects and announces network connectivity on Android. Reading IsConnectionAvailable queries the
 * system ConnectivityManager each time, while writing it raises NetworkAvailable or
 * NetworkUnavailable. ConnectionBroadcastReceiver receives connectivity-change broadcasts and
 * writes the shared listener's property, which is how subscribers hear of changes.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System;

    using Android.App;
    using Android.Content;
    using Android.Net;

    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.Interviewing.Core;

    /// <summary>
    /// The singleton binding means the receiver resolves the same instance that subscribers
    /// attached their handlers to.
    /// </summary>
    [Binding(typeof(IConnectionListener), Behavior = BindingBehavior.Singleton)]
    public class AndroidConnectionListener : IConnectionListener
    {
        public bool IsConnectionAvailable
        {
            get
            {
                NetworkInfo activeConnection =
                    ((ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService))
                        .ActiveNetworkInfo;
                // No active network, or any state other than Connected (such as Connecting), reads
                // as false.
                return activeConnection != null && activeConnection.GetState() == NetworkInfo.State.Connected;
            }

            // The written value is not kept; the next read queries the system again.
            set
            {
                if (value)
                {
                    this.OnNetworkAvailable();
                }
                else
                {
                    this.OnNetworkUnavailable();
                }
            }
        }

        public event EventHandler NetworkAvailable;

        public event EventHandler NetworkUnavailable;

        private void OnNetworkAvailable()
        {
            // The local copy keeps a handler that is removed after the null check from causing a
            // call on null.
            EventHandler handler = this.NetworkAvailable;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnNetworkUnavailable()
        {
            EventHandler handler = this.NetworkUnavailable;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    [BroadcastReceiver]
    [IntentFilter(new[] { ConnectivityManager.ConnectivityAction })]
    public class ConnectionBroadcastReceiver : BroadcastReceiver
    {
        private readonly IConnectionListener _connectionListener;

        public ConnectionBroadcastReceiver()
        {
            // If no resolver exists when the system constructs the receiver, the listener stays
            // null and every broadcast is ignored.
            IDependencyResolver resolver = DependencyResolverProvider.Current;

            if (resolver != null)
            {
                this._connectionListener = resolver.Resolve<IConnectionListener>();
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent != null)
            {
                if (this._connectionListener != null)
                {
                    // The extra is true when connectivity is lost; if it is absent, false is
                    // assumed and the network is reported as available.
                    this._connectionListener.IsConnectionAvailable = !intent.GetBooleanExtra(
                        ConnectivityManager.ExtraNoConnectivity,
                        false);
                }
            }
        }
    }
}
