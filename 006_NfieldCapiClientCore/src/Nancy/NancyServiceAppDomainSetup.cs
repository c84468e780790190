/*
 * Configures the dependency resolver and the interview engine inside the app domain that hosts
 * Nancy, through calls made from another app domain. Initialize must run first. It sets the shared
 * logger and stores a context logger in _log. It registers the Nancy assemblies with the type
 * scanner, initializes the resolver, adds the bindings from four named assemblies and binds the
 * logger. The Bind methods then each register one caller-supplied instance under its interface.
 * SetupInterviewingEngine reads many of those bindings back to build the engine options, so it
 * belongs after them. InitializeLifetimeService returns null, which gives the object an unlimited
 * lease.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security;
using Nancy.Bootstrapper;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Interviewing;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Nfield.Capi.Client.Core.Nancy
{
    /// <summary>
    /// Deriving from MarshalByRefObject means callers in another app domain reach this object
    /// through a proxy rather than through a copy.
    /// </summary>
    public class NancyServiceAppDomainSetup : MarshalByRefObject
    {
        /// <summary>
        /// _log stays null until Initialize runs. Every other method here logs through it, so
        /// calling them earlier throws a NullReferenceException.
        /// </summary>
        private ILogger _log;

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        [SecuritySafeCritical]
        public void Initialize(ILogger logger)
        {
            Ensure.ArgumentNotNull(logger, "logger");

            // The static logger is set before anything else. The context logger is kept for this
            // class's own messages.
            Logger.SetLogger(logger);
            _log = logger.ForContext(GetType());

            // This order matters: BindLogger adds to DependencyResolverProvider.Current, so the
            // resolver has to be initialized first.
            InitializeDependencyResolver();
            BindLogger();
        }

        private void InitializeDependencyResolver()
        {
            // NOTE: This code needs to register all bindings for resolving in the nancy app domain.
            _log.Verbose("InitializeDependencyResolver");
            SetNancyAssemblies();

            // The Nancy assemblies are registered with the type scanner before the resolver is
            // initialized.
            DependencyResolver.Initialize();

            var resolver = DependencyResolverProvider.Current;

            // These assemblies are loaded by name. If one cannot be found, Assembly.Load throws
            // and initialization stops partway, with the bindings of the earlier assemblies
            // already added.
            var assemblies = new[]
            {
                "TordeRia.Utilities.Core.Monodroid",
                "Nfield.Capi.Client.Core.Droid",
                "Nfield.Capi.Client.Core.Android",
                "TordeRia.Nfield.TemplateHelpers.Android"
            };

            foreach (string a in assemblies)
            {
                _log.Debug("Register {0}", a);
                // Each assembly's bindings go into the one shared resolver, in the order of the
                // list.
                resolver.AddBindings(new AssemblyBinder(Assembly.Load(a)));
            }     
        }

        public void BindLogger()
        {
			_log.Verbose("BindLogger");
            // The logger registered is the context logger built in Initialize, not the raw logger
            // passed in. It is flagged to replace an existing ILogger binding.
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<ILogger>(_log) { ReplaceExistingBindings = true });
        }

        /// <summary>
        /// Each Bind method from here on registers its argument as a single instance under one
        /// interface. Each sets ReplaceExistingBindings, so calling it again is meant to swap in
        /// the new instance.
        /// </summary>
        public void BindPathProvider(IPathProvider provider)
        {
			_log.Verbose("BindPathProvider");
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<IPathProvider>(provider) { ReplaceExistingBindings = true });
        }

        public void BindDatabaseRegistry(IDatabaseRegistry databaseRegistry) 
        {
			_log.Verbose("BindDatabaseRegistry");
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<IDatabaseRegistry>(databaseRegistry) { ReplaceExistingBindings = true });
        }

        public void BindCurrentInterviewRepository(ICurrentInterviewRepository repository)
        {
			_log.Verbose("BindCurrentInterviewRepository");
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<ICurrentInterviewRepository>(repository) { ReplaceExistingBindings = true });
        }

        public void BindInterviewWriter(IInterviewWriter interviewWriter)
        {
			_log.Verbose("BindTestClass");
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<IInterviewWriter>(interviewWriter) { ReplaceExistingBindings = true });
        }

        public void BindPerformanceMeter(IPerformanceMeter performanceMeter)
        {
			_log.Verbose("BindPerformanceMeter");
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<IPerformanceMeter>(performanceMeter) { ReplaceExistingBindings = true });
        }

        public void BindOrientationProvider(IOrientationProvider orientationProvider)
        {
			_log.Verbose("BindOrientationProvider");
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<IOrientationProvider>(orientationProvider) { ReplaceExistingBindings = true });
        }

        public void BindInterviewServiceState(IInterviewServiceState interviewServiceState)
        {
            _log.Verbose("BindInterviewServiceState");
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<IInterviewServiceState>(interviewServiceState) { ReplaceExistingBindings = true });
        }

        public void BindStateManager(IStateManager stateManager)
        {
            _log.Verbose("BindStateManager");
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<IStateManager>(stateManager) { ReplaceExistingBindings = true });
        }

        public void BindSoundRecorder(ISoundRecorder soundRecorder)
        {
			_log.Verbose("BindSoundRecorder");
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<ISoundRecorder>(soundRecorder) { ReplaceExistingBindings = true });
        }

        public void BindQuotaOvershootCalculator(IQuotaOvershootCalculator quotaOvershootCalculator)
        {
			_log.Verbose("QuotaOvershootCalculator");
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<IQuotaOvershootCalculator>(quotaOvershootCalculator) { ReplaceExistingBindings = true });
        }

        public void BindCapiStopwatch(IStopwatch stopwatch)
        {
			_log.Verbose("BindCapiStopwatch");
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<IStopwatch>(stopwatch) { ReplaceExistingBindings = true });
        }
        
        /// <summary>
        /// This has to run after the Bind calls, because the stopwatch, sound recorder, quota
        /// calculator, performance meter and orientation provider it passes in are resolved from
        /// those bindings. The other services come from the assembly bindings.
        /// </summary>
        public void SetupInterviewingEngine()
        {
			_log.Verbose("SetupInterviewingEngine");
            var resolver = DependencyResolverProvider.Current;

            // A new Engine instance is bound as IEngine each time this method runs.
            resolver.AddBindings(new InstanceBinder<IEngine>(new Engine()) { ReplaceExistingBindings = true });

            // SetOptions is called on the Engine type, not on the instance bound above.
            // InterviewStateStorage takes every registered IInterviewStateStorage through
            // ResolveAll. EngineStateHandling combines the Enabled and AboutToEnterState flags.
            Engine.SetOptions(new EngineOptions()
            {
                BinaryFormatter          = resolver.Resolve<IBinaryFormatter>(),
                Stopwatch                = resolver.Resolve<IStopwatch>(),
                SoundRecorder            = resolver.Resolve<ISoundRecorder>(),
                SurveyRegistry           = resolver.Resolve<ISurveyRegistry>(),
                BackgroundTaskExecutor   = resolver.Resolve<IBackgroundTaskExecutor>(),
                Logger                   = resolver.Resolve<TordeRia.Nfield.InterviewEngine.ILogger>(),
                QuotaOvershootCalculator = resolver.Resolve<IQuotaOvershootCalculator>(),
                PerformanceMeter         = resolver.Resolve<IPerformanceMeter>(),
                OrientationProvider      = resolver.Resolve<IOrientationProvider>(),
                InterviewStateStorage    = resolver.ResolveAll<IInterviewStateStorage>(),
                ExternalDataAccessor     = resolver.Resolve<IExternalDataAccessor>(),
                EngineStateHandling      = EngineStateHandling.Enabled | EngineStateHandling.AboutToEnterState
            });
        }

        /// <summary>
        /// Hands the assemblies that contain INancyEngine and IRazorViewRenderer to the type
        /// scanner explicitly. The log message above marks this as a Xamarin.Android workaround.
        /// </summary>
        private void SetNancyAssemblies()
        {
            _log.Verbose("Apply Xamarin.Android bug fix.");

            var assemblies = new List<Assembly>();
            assemblies.Add(typeof(global::Nancy.INancyEngine).Assembly);
            assemblies.Add(typeof(global::Nancy.ViewEngines.Razor.IRazorViewRenderer).Assembly);
            AppDomainAssemblyTypeScanner.RegisterAssemblies(assemblies);
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public override object InitializeLifetimeService()
        {
            // Prevent lease garbage collection for this remote object.
            return null;
        }
    }
}
