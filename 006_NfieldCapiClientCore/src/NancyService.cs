/*
 * Two MarshalByRefObject classes prepare and run a self-hosted Nancy web host from across an
 * app-domain boundary. The setup class must receive a logger first, because the other logging
 * methods read it. It then initializes the dependency resolver, loads fixed assemblies by name and
 * binds host-supplied instances. The implementation class resolves its logger from that resolver,
 * starts and stops the host, and can suspend a running interview. Both return a null lifetime
 * lease, so their proxies do not expire.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Permissions;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.Interviewing;
using Debugger = System.Diagnostics.Debugger;

namespace Nfield.Capi.Client.Core
{
    public class NancyServiceAppDomainSetup : MarshalByRefObject
    {
        /// <summary>
        /// Set only by InitializeLogger; the handler, InitializeDependencyResolver and each Bind
        /// method read it, so calling them earlier throws NullReferenceException.
        /// </summary>
        private IActionsLog _log;

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public void InitializeLogger(IActionsLog logger)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            _log = logger;
            // Each call adds another handler, so calling this twice logs every unhandled exception
            // twice; the handler only logs.
            AppDomain.CurrentDomain.UnhandledException += _appDomain_UnhandledException;
        }

        private void _appDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _log.Error("Uncaught exception in interviewing appdomain: {0}", e.ExceptionObject.ToString());
        }

        public void InitializeDependencyResolver()
        {
            _log.Verbose("InitializeDependencyResolver");
            DependencyResolver.Initialize();
            var dependencyResolver = DependencyResolverProvider.Current;

            string[] pcls = new [] 
            { 
                "TordeRia.Utilities.Core.Monodroid",
                "Nfield.Capi.Client.Core.Droid",
                "Nfield.Capi.Client.Core.Android",
                "TordeRia.Nfield.InterviewEngine.Monodroid",
                "TordeRia.Nfield.InterviewEngine.QuickCode.Monodroid",
                "TordeRia.Nfield.TemplateHelpers.Android"
            };

            // The logger binding is added with replacement before any assembly binder, and
            // NancyServiceImplementation's constructor later resolves IActionsLog from this
            // resolver.
            dependencyResolver.AddBindings(
                new InstanceBinder<IActionsLog>(_log) { ReplaceExistingBindings = true });

            foreach (var pcl in pcls)
            {
                _log.Verbose("Register {0}", pcl);
                // Assembly.Load resolves by name; if one fails, its exception propagates and the
                // names after it stay unregistered.
                dependencyResolver.AddBindings(new AssemblyBinder(System.Reflection.Assembly.Load(pcl)));
            }
        }

        public void BindPathProvider(Nfield.Capi.Client.Core.Utilities.IPathProvider provider)
        {
            _log.Verbose("BindPathProvider");
            var dependencyResolver = DependencyResolverProvider.Current;
            // Each Bind method replaces any earlier binding of its interface, so the last instance
            // passed wins.
            dependencyResolver.AddBindings(new InstanceBinder<Nfield.Capi.Client.Core.Utilities.IPathProvider>(provider) { ReplaceExistingBindings = true });
        }

        public void BindCurrentInterviewRepository(Nfield.Capi.Client.Core.Repositories.ICurrentInterviewRepository repository)
        {
            _log.Verbose("BindCurrentInterviewRepository");
            var dependencyResolver = DependencyResolverProvider.Current;
            dependencyResolver.AddBindings(new InstanceBinder<Nfield.Capi.Client.Core.Repositories.ICurrentInterviewRepository>(repository) { ReplaceExistingBindings = true });
        }

        public void BindPerformanceMeter(TordeRia.Counters.IPerformanceMeter performanceMeter)
        {
            _log.Verbose("BindPerformanceMeter");
            var dependencyResolver = DependencyResolverProvider.Current;
            dependencyResolver.AddBindings(new InstanceBinder<TordeRia.Counters.IPerformanceMeter>(performanceMeter) { ReplaceExistingBindings = true });
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Needs to be nonstatic to make sure this executes in the correct app domain. (?)")]
        public void SetNancyAssemblies()
        {
            // http://stackoverflow.com/questions/14518374/resourceviewlocationprovider-crash-in-embedded-nancy-running-in-a-c-sharp-libr

            System.Collections.Generic.List<System.Reflection.Assembly> assemblies = new System.Collections.Generic.List<System.Reflection.Assembly>();

            assemblies.Add(typeof(global::Nancy.INancyEngine).Assembly);              // Nancy
            assemblies.Add(typeof(global::Nancy.Hosting.Self.NancyHost).Assembly); // Nancy.Hosting.Self
            assemblies.Add(typeof(global::Nancy.ViewEngines.Razor.IRazorViewRenderer).Assembly);    // Nancy.ViewEngines.Razor

            // Registering these assemblies lets Nancy's type scanner see them; called through a
            // proxy, it affects the app domain that owns this object.
            global::Nancy.Bootstrapper.AppDomainAssemblyTypeScanner.RegisterAssemblies(assemblies);
        }

    }
    public class NancyServiceImplementation : MarshalByRefObject
    {
        private readonly TordeRia.Logging.IActionsLog _log;

        public NancyServiceImplementation()
        {
            // IActionsLog must already be resolvable, so create this after the setup's
            // InitializeDependencyResolver; the child logger is named after the runtime type.
            var logger = DependencyResolverProvider.Current.Resolve<TordeRia.Logging.IActionsLog>();
            _log = logger.GetLogger(this.GetType().Name);
        }

        private global::Nancy.Hosting.Self.NancyHost _nancyHost;

        public void Start()
        {
            _log.Verbose("StartService");
            try
            {
                // start Nancy service
                _log.Verbose("Creating uri");
                Uri uri;
                // The host listens only on the local loopback interface, port 8081.
                uri = new Uri("http://127.0.0.1:8081/");
                _log.Verbose("Getting bootstrapper");
                var bootstrapper = new CapiNancyBootstrapper(_log);
                _log.Verbose("create NancyHost");
                _nancyHost = new global::Nancy.Hosting.Self.NancyHost(bootstrapper, uri);
                _log.Verbose("Starting NancyHost");
                _nancyHost.Start();
                _log.Verbose("NancyHost started");
            }
            catch (Exception ex)
            {
                // Failures are logged at verbose level, then rethrown with their original stack.
                _log.Verbose(ex.Message);
                _log.Verbose(ex.StackTrace);
                throw;
            }
        }

        public void Stop()
        {
            try
            {
                _log.Verbose("StopService");
                _log.Verbose("Stopping Nancy host");
                // Needs a prior successful Start; if _nancyHost is null the exception is logged
                // and rethrown, and clearing it makes a second Stop throw too.
                _nancyHost.Stop();
                _nancyHost = null;
            }
            catch (Exception ex)
            {
                _log.Verbose(ex.Message);
                _log.Verbose(ex.StackTrace);
                throw;
            }
        }

        public void PauseRunningInterview()
        {
            _log.Verbose("PauseRunningInterview");
            try
            {
                // Resolved from TinyIoC's current container, unlike the other resolutions in this
                // file.
                var runningInterview =
                    TinyIoC.TinyIoCContainer.Current.Resolve<InterviewWrapper>();
                // Ends only an existing interview; success is logged only when EndWithReason
                // returns true.
                if (runningInterview.Interview != null && runningInterview.Interview.EndWithReason(TordeRia.Nfield.InterviewEngine.InterviewEndReason.Suspended, "Suspended"))
                {
                    _log.Verbose("Interview Paused");
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers never learn that pausing failed.
                _log.Error("Error pausing interview: {0}", e.Message);
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public interface INancyService
    {
        void StartService();
        void StopService();
        void WaitForRunning();
    }
}
