/*
 * Starts, binds to and stops an Android background service and exposes its INancyService once the
 * binding exists. StartService starts and binds through the application context; the system then
 * calls OnServiceConnected, which stores the binder and sets the reset event that WaitForRunning
 * blocks on. Unbinding or a disconnect clears the binder and resets the event, so later waits
 * block until a new connection arrives. One instance is shared per scope, and the service intent
 * is resolved afresh on every start or stop.
 */
namespace Nfield.Capi.Client.Core.Android
{
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using global::Android.Content;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using Nfield.Capi.Client.Core.Infrastructure;
    using Serilog;

    [Binding(typeof(IInterviewServiceManager), Behavior = BindingBehavior.OncePerScope)]
    public class InterviewServiceManager : Java.Lang.Object, IInterviewServiceManager, IServiceConnection
    {
        private readonly ILogger _log;
        /// <summary>
        /// Signalled while a binder is held; WaitForRunning blocks on it without a timeout.
        /// </summary>
        private readonly ManualResetEvent _nancyServiceBound = new ManualResetEvent(false);
        private Context _packageContext;
        private readonly IDependencyResolver _resolver;
        private readonly IInterviewServiceState _interviewServiceState;
        private NancyServiceBinder _nancyServiceBinder;

        public InterviewServiceManager(IDependencyResolver resolver, IInterviewServiceState interviewServiceState, ILogger log)
        {
            Ensure.ArgumentNotNull(resolver, "resolver");
            Ensure.ArgumentNotNull(interviewServiceState, nameof(interviewServiceState));
            Ensure.ArgumentNotNull(log, nameof(log));

            _log = log.ForContext(GetType());
            _resolver = resolver;
            _interviewServiceState = interviewServiceState;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public void StartService()
        {
            var intent = NancyServiceIntent;
            _packageContext = global::Android.App.Application.Context;
            _packageContext.StartService(intent);
            // Zero bind flags do not create the service, so the explicit start just before is what
            // brings it up.
            _packageContext.BindService(intent, this, default(Bind));
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public void UnbindService()
        {
            // Does nothing before StartService has stored a context.
            if (_packageContext != null)
            {
                _packageContext.UnbindService(this);
                _nancyServiceBinder = null;
                _nancyServiceBound.Reset();
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public void StopService()
        {
            if (_packageContext != null)
            {
                var intent = NancyServiceIntent;
                _packageContext.StopService(intent);
            }
        }

        public bool WaitForRunning()
        {
            if (_nancyServiceBinder == null)
            {
                _nancyServiceBound.WaitOne();
            }

            // Rechecked after the wait because a disconnect can clear the binder again; with a
            // binder, the call waits for the service itself to run and reports whether it started
            // fresh.
            if (_nancyServiceBinder != null)
            {
                _nancyServiceBinder.Service.WaitForRunning();
                return _nancyServiceBinder.FreshStart;
            }
            return false;
        }

        public void ReloadWhenNeeded()
        {
            // The reload happens only after templates are loaded; it stops and starts the service
            // through the binder, so a binding must exist.
            if (!_interviewServiceState.TemplatesLoaded)
            {
                return;
            }

            _log.Verbose("Reloading Nancy Service because of Templates loaded");
            _nancyServiceBinder.Service.StopService();
            _nancyServiceBinder.Service.StartService();
        }

        /// <summary>
        /// Requires a current binding; callers read it after WaitForRunning.
        /// </summary>
        public INancyService Service => _nancyServiceBinder.Service;

        #region IServiceConnection implementation
        public void OnServiceConnected(ComponentName name, global::Android.OS.IBinder service)
        {
            _log.Verbose("OnServiceConnected");
            // The binder is cast to NancyServiceBinder, so this connection only works with a
            // service that returns that binder type.
            _nancyServiceBinder = (NancyServiceBinder)service;
            _nancyServiceBound.Set();
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            _log.Verbose("OnServiceDisconnected");
            _nancyServiceBound.Reset();
            _nancyServiceBinder = null;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Runs even when finalizing, and before the event is disposed, since unbinding resets it.
            UnbindService();
            StopService();

            // The wait handle is disposed only on explicit disposal, not from the finalizer.
            if (disposing)
            {
                _nancyServiceBound.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the intent to use to start the nancy service
        /// </summary>
        /// <value>The nancy service intent.</value>
        private Intent NancyServiceIntent => (Intent)_resolver.Resolve<INancyServiceIntent>().NativeObject;
    }
}
