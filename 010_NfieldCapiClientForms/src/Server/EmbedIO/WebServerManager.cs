using System;
using System.Net;
using System.Text;
using System.Threading;
using EmbedIO;
using EmbedIO.WebApi;
using Nancy.ViewEngines;
using Newtonsoft.Json;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Interviewing;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.TemplateHelpers;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using Serilog;
using EngineStateHandling = TordeRia.Nfield.InterviewEngine.EngineStateHandling;
using ILogger = Serilog.ILogger;


namespace Nfield.Capi.Client.Forms.Server.EmbedIO
{
    public static class WebServerManager
    {
        /// <summary>
        /// Static state shared by all calls; Server and ServerResolver act as run-once guards for
        /// starting the server and adding bindings.
        /// </summary>
        private static WebServer Server = null;
        private static CancellationTokenSource ServerCancellationTokenSource = null;
        private static IDependencyResolver ServerResolver = null;

        static ILogger _logger;
        public static void StartWebServer()
        {
            // Server is never cleared in this class, so once set, later calls return here,
            // including after StopWebServer has cancelled the token.
            if (Server != null)
                return;

            Server = CreateWebServer();
            ServerCancellationTokenSource = new CancellationTokenSource();

            // The task from RunAsync is not awaited, so this method returns at once while the
            // server keeps listening until the token is cancelled.
            Server.RunAsync(ServerCancellationTokenSource.Token);
        }

        public static void StopWebServer()
        {
            // Cancelling the token ends the RunAsync loop started in StartWebServer; the token
            // source is only created there, so StartWebServer must run first.
            ServerCancellationTokenSource.Cancel();
        }

        private static WebServer CreateWebServer()
        {
            try
            {

                // The logger is resolved before anything else because every module, the controller
                // and Server_StateChanged use this same instance.
                _logger = DependencyResolverProvider.Current.Resolve<ILogger>();

                // Bindings must be registered before the resolves below, since IViewLocator and
                // IEngine only become resolvable once InitializeDependencyResolver has added them.
                InitializeDependencyResolver();

                var interviewRunner = DependencyResolverProvider.Current.Resolve<IInterviewRunner>();
                var repository = DependencyResolverProvider.Current.Resolve<ICurrentInterviewRepository>();
                var referenceFilesRegistryFactory = DependencyResolverProvider.Current.Resolve<IReferencedFilesRegistryFactory>();
                var staticContent = DependencyResolverProvider.Current.Resolve<ICurrentInterviewStaticContent>();
                var currentUser = DependencyResolverProvider.Current.Resolve<ICurrentUser>();
                var encryptionFacade = DependencyResolverProvider.Current.Resolve<IEncryptionFacade>();
                var staticInterviewcontentRepository = DependencyResolverProvider.Current.Resolve<IStaticInterviewContentRepository>();
                var environmentFuncs = DependencyResolverProvider.Current.Resolve<IEnvironmentFuncs>();
                var manager = DependencyResolverProvider.Current.Resolve<IStateManager>();
                var viewLocator = DependencyResolverProvider.Current.Resolve<IViewLocator>();
                var commandProcessor = DependencyResolverProvider.Current.Resolve<ICommandProcessor>();
                var commandResultManager = DependencyResolverProvider.Current.Resolve<ICommandCallbackResultsManager>();
                var jsonConverter = DependencyResolverProvider.Current.Resolve<IJsonConverter>();

                // One controller instance is created and handed to all three Web API routes, so
                // any state it holds is shared across them.
                var interviewingController = new InterviewingWebApiController(interviewRunner, repository, referenceFilesRegistryFactory,
                    staticContent, viewLocator, manager, _logger);


                // Modules are added in sequence, with the specific command, warm-up, content and
                // error modules and the Interview routes ahead of DefaultModule. The three
                // Interview templates differ by segment count: for example /Interview/s1/i1/next
                // has three segments after Interview and matches the
                // {surveyId}/{interviewId}/{operation} template.
                WebServer server =  new WebServer(ws => ws
                        .WithUrlPrefix("http://127.0.0.1:8080")
                        .WithMode(HttpListenerMode.EmbedIO))
                    .WithModule(new ExecuteCommandModule(commandProcessor, jsonConverter, _logger))
                    .WithModule(new CommandCallBackModule(commandResultManager, jsonConverter, _logger))
                    .WithModule(new WarnUpInterviewModule(interviewRunner, _logger))
                    .WithModule(new StopWarnUpInterviewModule(interviewRunner, _logger))
                    .WithModule(new InterviewContentModule(staticInterviewcontentRepository, encryptionFacade,
                        currentUser, _logger))
                    .WithModule(new InterviewErrorModule(_logger))
                    .WithWebApi(@"/Interview/{surveyId}/{interviewerId}/{domainId}/{operation}", m => m
                        .WithController(() => interviewingController))
                    .WithWebApi(@"/Interview/{surveyId}/{interviewId}/{operation}", m => m
                        .WithController(() => interviewingController))
                    .WithWebApi(@"/Interview/{surveyId}/{interviewId}", m => m
                        .WithController(() => interviewingController))
                    .WithModule(new DefaultModule(environmentFuncs, _logger))
                    .HandleHttpException(async (context, httpException) =>
                    {
                        // The status code is set before any body is written, so both branches
                        // below send the original HTTP error code.
                        context.Response.StatusCode = httpException.StatusCode;

                        // A 404 gets a custom page naming the requested path, HTML-encoded so the
                        // path text is shown as text rather than markup; every other status uses
                        // EmbedIO's standard HTML page.
                        if (httpException.StatusCode == (int)HttpStatusCode.NotFound)
                            await context.SendStringAsync(
                                   "<h1>404:</h1><h2>" + WebUtility.HtmlEncode(context.Route.Path) + " does not exists.</h2>", "text/html",
                                    Encoding.UTF8)
                                .ConfigureAwait(false);
                        else
                            await context.SendStandardHtmlAsync(httpException.StatusCode).ConfigureAwait(false);
                    });

                // Subscribing before returning means the transitions made once RunAsync starts are
                // all logged.
                server.StateChanged += Server_StateChanged;

                return server;
            }
            catch (Exception e)
            {
                // On any failure while resolving or building, only the message goes to the console
                // and null is returned to StartWebServer.
                Console.WriteLine(e.Message);
                return null;
            }
        }

        private static void Server_StateChanged(object sender, WebServerStateChangedEventArgs e)
        {
            // Relies on _logger, which CreateWebServer sets before the handler is attached.
            _logger.Information($"Server state changed from {e.OldState} to {e.NewState}");
        }

        private static void InitializeDependencyResolver()
        {
            // Makes the method run once per process, so bindings are not added again if the server
            // is built a second time.
            if(ServerResolver !=  null)
                return;

            ServerResolver = DependencyResolverProvider.Current;

            // Singleton bindings mean every resolve of these interfaces returns one shared
            // instance, so the engine initialized below is the same one later handed to modules
            // and controllers.
            ServerResolver.AddBindings(new TypeBinder<IViewLocator>(typeof(CompiledViewLocator), BindingBehavior.Singleton));
            ServerResolver.AddBindings(new TypeBinder<IEngine>(typeof(Engine), BindingBehavior.Singleton));
            ServerResolver.AddBindings(new TypeBinder<ICapiPerformanceMeter>(typeof(PerformanceMeterWrapper), BindingBehavior.Singleton));

            // Must follow the IEngine binding above, otherwise the resolve in
            // SetupInterviewingEngine would not yield the Engine type.
            SetupInterviewingEngine();

        }

        private static void SetupInterviewingEngine()
        {
            // The engine is only initialized when the resolved IEngine is the concrete Engine; any
            // other implementation is left untouched.
            if (ServerResolver.Resolve<IEngine>() is Engine engine)
            {
                // EngineStateHandling combines both flags, so the engine both restores prior
                // interview state and dumps its current state.
                var options = new EngineOptions
                {
                    Stopwatch = ServerResolver.Resolve<TordeRia.Nfield.InterviewEngine.Interfaces.IStopwatch>(),
                    StopwatchFactory = ServerResolver.Resolve<TordeRia.Nfield.InterviewEngine.Interfaces.IStopwatchFactory>(),
                    SoundRecorder = ServerResolver.Resolve<ISoundRecorder>(),
                    Logger = ServerResolver.Resolve<TordeRia.Nfield.InterviewEngine.ILogger>(),
                    QuotaOvershootCalculator = ServerResolver.Resolve<IQuotaOvershootCalculator>(),
                    PerformanceMeter = ServerResolver.Resolve<IPerformanceMeter>(),
                    OrientationProvider = ServerResolver.Resolve<IOrientationProvider>(),
                    InterviewStateStorageStrategy = ServerResolver.Resolve<IInterviewStateStorageStrategy>(),
                    ExternalDataAccessor = ServerResolver.Resolve<IExternalDataAccessor>(),
                    LfqListAccessor = ServerResolver.Resolve<ILfqListAccessor>(),
                    EngineStateHandling = EngineStateHandling.RestoreState | EngineStateHandling.DumpState,
                    InterviewingMetrics = ServerResolver.Resolve<IInterviewingMetrics>(),
                    RequestExecutor = ServerResolver.Resolve<TordeRia.Nfield.InterviewEngine.Interfaces.IRequestExecutor>()
                };

                // Initialize is called on the singleton instance, so every later resolve of
                // IEngine gets an engine that already has these options.
                engine.Initialize(options);
            }
        }

        /// <summary>
        /// Inherits MarshalByRefObject so it can be used by reference across application domains;
        /// Start, Halt and Dispose forward directly to the wrapped meter.
        /// </summary>
        private sealed class PerformanceMeterWrapper : MarshalByRefObject, ICapiPerformanceMeter
        {
            private readonly TordeRia.Counters.IPerformanceMeter _performanceMeter;

            public PerformanceMeterWrapper(TordeRia.Counters.IPerformanceMeter performanceMeter)
            {
                _performanceMeter = performanceMeter;
            }

            public void Initialize(string path, string brand, string model, string version)
            {
                throw new NotImplementedException();
            }

            public void Start(string id)
            {
                _performanceMeter.Start(id);
            }

            public void Halt()
            {
                _performanceMeter.Halt();
            }

            public void Dispose()
            {
                _performanceMeter.Dispose();
            }

            /// <summary>
            /// Returning null gives the remoting proxy an unlimited lifetime, so the wrapper is not
            /// collected while a remote caller still holds it.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }


    }
}
