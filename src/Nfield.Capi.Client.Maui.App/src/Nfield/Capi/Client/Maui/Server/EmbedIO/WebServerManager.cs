using EmbedIO.WebApi;
using EmbedIO;
using Nancy.ViewEngines;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Interviewing;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.TemplateHelpers;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine;
using System;
using IStopwatch = TordeRia.Nfield.InterviewEngine.Interfaces.IStopwatch;
using System.Text;
using System.Threading;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia.Counters;
using ILogger = Serilog.ILogger;
using Nfield.Capi.Client.Core.ClientData;
using Serilog;

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

public static class WebServerManager
{
    /// <summary>
    /// Set once by StartWebServer and never reset here, so later start calls return early even
    /// after the server has been stopped.
    /// </summary>
    private static WebServer Server;
    /// <summary>
    /// The token passed to RunAsync; cancelling it through StopWebServer ends the listening loop.
    /// It is null until StartWebServer has run.
    /// </summary>
    private static CancellationTokenSource ServerCancellationTokenSorce;
    /// <summary>
    /// Non-null once the extra bindings have been added, which keeps InitializeDependencyResolver
    /// from binding them twice.
    /// </summary>
    private static IDependencyResolver ServerResolver;
    /// <summary>
    /// Resolved in CreateWebServer before any module is built, and used later by the state-change
    /// handler.
    /// </summary>
    private static ILogger _logger;

    public static void StartWebServer()
    {
        if (Server is not null)
        {
            return;
        }
        Server = CreateWebServer();
        ServerCancellationTokenSorce = new CancellationTokenSource();
        // The returned task is not awaited, so StartWebServer returns while the server keeps
        // listening in the background until the token is cancelled.
        Server.RunAsync(ServerCancellationTokenSorce.Token);
    }

    public static void StopWebServer()
    {
        ServerCancellationTokenSorce.Cancel();
    }

    /// <summary>
    /// Whether the server has been created and listens for the interview pages.
    /// </summary>
    internal static bool IsListening => Server?.State == WebServerState.Listening;

    private static WebServer CreateWebServer()
    {
        try
        {
            // The logger is resolved first because every module below and the state-change handler
            // depend on it.
            _logger = DependencyResolverProvider.Current.Resolve<ILogger>();

            InitializeDependencyResolver();

            var interviewRunner = DependencyResolverProvider.Current.Resolve<IInterviewRunner>();
            var interviewRepository = DependencyResolverProvider.Current.Resolve<ICurrentInterviewRepository>();
            var referendedFilesRepository = DependencyResolverProvider.Current.Resolve<IReferencedFilesRegistryFactory>();
            var currentInterview = DependencyResolverProvider.Current.Resolve<ICurrentInterviewStaticContent>();
            var currentUser = DependencyResolverProvider.Current.Resolve<ICurrentUser>();
            var encryptionFacade = DependencyResolverProvider.Current.Resolve<IEncryptionFacade>();
            var staticContentRepository = DependencyResolverProvider.Current.Resolve<IStaticInterviewContentRepository>();
            var environmentService = DependencyResolverProvider.Current.Resolve<IEnvironmentFuncs>();
            var stateManager = DependencyResolverProvider.Current.Resolve<IStateManager>();
            var viewLocator = DependencyResolverProvider.Current.Resolve<IViewLocator>();

            var commandProcessor = DependencyResolverProvider.Current.Resolve<ICommandProcessor>();
            var commandCallbackResultsManager = DependencyResolverProvider.Current.Resolve<ICommandCallbackResultsManager>();

            var jsonConverter = DependencyResolverProvider.Current.Resolve<IJsonConverter>();

            // One controller factory serves all three route templates; each request gets its own
            // controller instance built from the shared dependencies.
            Func<InterviewingWebApiController> interviewingController = () => new InterviewingWebApiController(interviewRunner, interviewRepository, referendedFilesRepository, currentInterview, viewLocator, stateManager, _logger);
            // Modules are registered in order, and the default module comes last so that the more
            // specific modules are tried before it.
            var server = new WebServer(ws => ws.WithUrlPrefix("http://127.0.0.1:8080")
                .WithMode(HttpListenerMode.EmbedIO))
                .WithModule(new ExecuteCommandModule(commandProcessor, jsonConverter, _logger))
                .WithModule(new CommandCallBackModule(commandCallbackResultsManager, jsonConverter, _logger))
                .WithModule(new WarnUpInterviewModule(interviewRunner, _logger))
                .WithModule(new StopWarnUpInterviewModule(interviewRunner, _logger))
                .WithModule(new InterviewContentModule(staticContentRepository, encryptionFacade, currentUser, _logger))
                .WithModule(new InterviewErrorModule(_logger))
                .WithWebApi("/Interview/{surveyId}/{interviewerId}/{domainId}/{operation}",
                    m => m.WithController(interviewingController))
                .WithWebApi("/Interview/{surveyId}/{interviewId}/{operation}",
                    m => m.WithController(interviewingController))
                .WithWebApi("/Interview/{surveyId}/{interviewId}",
                    m => m.WithController(interviewingController))
                .WithModule(new DefaultModule(environmentService, _logger));

            // Sets the status code before writing the body. A 404 gets a custom page: a request
            // for "/a<b" becomes "<h2>/a&lt;b does not exists.</h2>" because the path is
            // HTML-encoded. Every other status gets EmbedIO's standard HTML page for that code.
            server.HandleHttpException(async (ctx, ex) =>
            {
                ctx.Response.StatusCode = ex.StatusCode;
                switch (ex.StatusCode)
                {
                    case 404:
                        await ctx.SendStringAsync("<h1>404:</h1><h2>" + System.Net.WebUtility.HtmlEncode(ctx.Route.Path) + " does not exists.</h2>", "text/html", Encoding.UTF8);
                        break;
                    default:
                        await ctx.SendStandardHtmlAsync(ex.StatusCode);
                        break;
                }
            });

            server.StateChanged += Server_StateChanged;

            return server;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Writes each server state transition, for example from Loading to Listening, to the resolved
    /// Serilog logger.
    /// </summary>
    private static void Server_StateChanged(object sender, WebServerStateChangedEventArgs e)
    {
        _logger.Information($"Server state changed from {e.OldState} to {e.NewState}");
    }

    private static void InitializeDependencyResolver()
    {
        if (ServerResolver is not null)
        {
            return;
        }

        // Binds straight into the shared resolver, so the bindings are visible to every later
        // resolve through DependencyResolverProvider.Current.
        ServerResolver = DependencyResolverProvider.Current;

        // Both the view locator and the engine are bound with singleton behavior, so
        // SetupInterviewingEngine configures the same engine instance that later resolves return.
        ServerResolver.AddBindings(new TypeBinder<IViewLocator>(typeof(CompiledViewLocator), BindingBehavior.Singleton));
        ServerResolver.AddBindings(new TypeBinder<IEngine>(typeof(Engine), BindingBehavior.Singleton));

        ServerResolver.AddBindings(new TypeBinder<ICapiPerformanceMeter>(typeof(PerformanceMeterWrapper), BindingBehavior.Singleton));

        SetupInterviewingEngine();
    }

    /// <summary>
    /// Collects the engine's collaborators from the resolver and passes them to the engine in one
    /// EngineOptions object.
    /// </summary>
    private static void SetupInterviewingEngine()
    {
        // If the resolved engine is not an Engine, the cast gives null and the ?. on Initialize
        // skips configuration with no error.
        var engine = ServerResolver.Resolve<IEngine>() as Engine;
        var stopwatch = ServerResolver.Resolve<IStopwatch>();
        var stopwatchFactory = ServerResolver.Resolve<IStopwatchFactory>();
        var soundRecorder = ServerResolver.Resolve<ISoundRecorder>();
        var logger = ServerResolver.Resolve<TordeRia.Nfield.InterviewEngine.ILogger>();
        var quotaOvershootCalculator = ServerResolver.Resolve<IQuotaOvershootCalculator>();
        var performanceMeter = ServerResolver.Resolve<TordeRia.Nfield.InterviewEngine.IPerformanceMeter>();
        var orientationProvider = ServerResolver.Resolve<IOrientationProvider>();
        var interviewStateStorageStrategy = ServerResolver.Resolve<IInterviewStateStorageStrategy>();
        var lfqListAccessor = ServerResolver.Resolve<ILfqListAccessor>();
        var interviewingMetrics = ServerResolver.Resolve<IInterviewingMetrics>();
        var requestExecutor = ServerResolver.Resolve<IRequestExecutor>();
        var externalDataAccessor = ServerResolver.Resolve<IExternalDataAccessor>();

        var options = new EngineOptions
        {
            Stopwatch = stopwatch,
            StopwatchFactory = stopwatchFactory,
            SoundRecorder = soundRecorder,
            Logger = logger,
            QuotaOvershootCalculator = quotaOvershootCalculator,
            PerformanceMeter = performanceMeter,
            OrientationProvider = orientationProvider,
            InterviewStateStorageStrategy = interviewStateStorageStrategy,
            LfqListAccessor = lfqListAccessor,
            EngineStateHandling = EngineStateHandling.FullRoundtripOnly,
            InterviewingMetrics = interviewingMetrics,
            RequestExecutor = requestExecutor,
            ExternalDataAccessor = externalDataAccessor
        };
        engine?.Initialize(options);
    }

    /// <summary>
    /// Adapts TordeRia.Counters.IPerformanceMeter to ICapiPerformanceMeter and forwards Start, Halt
    /// and Dispose to the wrapped meter.
    /// </summary>
    private sealed class PerformanceMeterWrapper : MarshalByRefObject, ICapiPerformanceMeter, IDisposable
    {
        private readonly TordeRia.Counters.IPerformanceMeter _performanceMeter;

        public PerformanceMeterWrapper(TordeRia.Counters.IPerformanceMeter performanceMeter)
        {
            _performanceMeter = performanceMeter;
        }


        /// <summary>
        /// Does nothing; the path, brand, model and version arguments are ignored.
        /// </summary>
        public void Initialize(string path, string brand, string model, string version)
        {
        }

        public void Start(string id)
        {
            _performanceMeter.Start(id);
        }

        public void Halt()
        {
            _performanceMeter.Halt();
        }

        /// <summary>
        /// The wrapped meter must implement IDisposable, or this cast throws InvalidCastException.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)_performanceMeter).Dispose();
        }

        public override object InitializeLifetimeService()
        {
            // Disable LifeTime based unregistration of Remoting Object
            return null;
        }
    }
}
