/*
 * Entry point that owns a dependency resolver and exposes the interview and questionnaire
 * factories resolved from it. Initialize must run first: it stores a copy of the options, binds
 * them as IEngineOptions and hands the engine to the dependency-injection setup. Until then the
 * factory getters throw OdinException. Disposing the engine disposes the resolver.
 */
using System;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine
{
    public sealed class Engine : IEngine, IDisposable
    {
        internal EngineOptions Options { get; set; }
        internal Resolver Resolver { get; private set; }

        public Engine()
        {
            Resolver = new Resolver(this);
        }

        public IInterviewFactory InterviewFactory
        {
            get
            {
                CheckOptionsSet();
                return Resolver.Resolve<IInterviewFactory>();
            }
        }

        public IQuestionnaireFactory QuestionnaireFactory
        {
            get
            {
                CheckOptionsSet();
                return Resolver.Resolve<IQuestionnaireFactory>();
            }
        }

        private void CheckOptionsSet()
        {
            if (Options == null)
            {
                throw new OdinException("Engine.Initialize not called");
            }
        }

        public void Initialize(EngineOptions options)
        {
            Ensure.ArgumentNotNull(options, "options");
            // A second call is ignored, so the options from the first call stay in force.
            if (Options != null)
            {
                return;
            }

            // MemberwiseClone makes a shallow copy. Later changes to the caller's options object
            // do not reach the engine, but the service instances it references are shared.
            Options = options.Clone();
            Resolver.AddInstanceBinding<IEngineOptions>(Options);
            InterviewDependencyInjection.Initialize(this);
        }

        internal void RegisterExternalInterfaces()
        {
            // Binds the service instances carried by the stored options into the resolver. Options
            // must already be set when this runs.
            Resolver.AddInstanceBinding(Options.SoundRecorder);
            Resolver.AddInstanceBinding(Options.StopwatchFactory);
            Resolver.AddInstanceBinding(Options.Stopwatch);
            Resolver.AddInstanceBinding(Options.Logger);
            Resolver.AddInstanceBinding(Options.QuotaOvershootCalculator);
            Resolver.AddInstanceBinding(Options.PerformanceMeter);
            Resolver.AddInstanceBinding(Options.InterviewingMetrics);
            Resolver.AddInstanceBinding(Options.OrientationProvider);
            Resolver.AddInstanceBinding<IInterviewStateStorageStrategy>(Options.InterviewStateStorageStrategy);
            Resolver.AddInstanceBinding(Options.LfqListAccessor);
            Resolver.AddInstanceBinding(Options.RequestExecutor);
            Resolver.AddInstanceBinding(Options.ExternalDataAccessor);
        }

        internal void Verify()
        {
            Resolver.Verify();
        }

        public void Dispose()
        {
            Resolver.Dispose();
        }
    }
}
