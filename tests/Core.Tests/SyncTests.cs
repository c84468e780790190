using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NSubstitute;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// A first full sync against the survey server stand-in, with the service clients, sessions and
    /// web client factory bound as MauiProgram binds them and the screen's parts substituted.
    /// </summary>
    public sealed class SyncTests : IDisposable
    {
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "core-sync-" + Guid.NewGuid().ToString("N"));
        private readonly SurveyServer.SurveyServer _server;
        private readonly CoreHost _host = new CoreHost();

        public SyncTests()
        {
            var sample = Path.Combine(AppContext.BaseDirectory, "SampleData");
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(_dataFolder, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            // A live survey's package carries its ETag setting.
            var settings = Path.Combine(_dataFolder, "Surveys", "SampleSurvey", "settings.json");
            // The entry goes in front of every "[" in the file, so settings.json is expected to
            // hold one array. Because of the trailing comma, that array must not be empty.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("[", "[ { \"Setting\": \"SurveyPackageLiveETag\", \"Value\": \"1\" },"));
            // Each sampling point of a quota survey comes with its quota.
            var samplingPoints = Path.Combine(_dataFolder, "Surveys", "SampleSurvey", "samplingpoints.json");
            // A Quota object goes in front of each SamplingPointId key, so every sampling point
            // object gains one.
            File.WriteAllText(samplingPoints, File.ReadAllText(samplingPoints).Replace("\"SamplingPointId\":", "\"Quota\": { \"Name\": \"Total\", \"Target\": 10 }, \"SamplingPointId\":"));

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new SurveyServer.SurveyServer(port, _dataFolder);
            _server.Start();

            var resolver = _host.Resolver;
            _host.Settings.GetApiUri().Returns(new Uri(_server.BaseUrl));
            resolver.Resolve<IDeviceInformation>().AppVersionName.Returns("2.0");
            var retry = Substitute.For<IServiceRetryUtility>();
            // The action runs once and the result is Succeeded. An exception thrown by the action
            // propagates and is never retried.
            retry.RetryAsync(Arg.Any<Func<Task>>(), Arg.Any<int>()).Returns(async c =>
            {
                await c.Arg<Func<Task>>()().ConfigureAwait(false);
                return new RetryResult(RetryStatus.Succeeded, null);
            });
            resolver.AddBindings(new ReplaceInstanceBinder<IServiceRetryUtility>(retry));
            // The screen and platform parts are substituted, so the sync runs without a device.
            resolver.AddBindings(new ReplaceInstanceBinder<IProgressBar>(Substitute.For<IProgressBar>()));
            resolver.AddBindings(new ReplaceInstanceBinder<INetworkManager>(Substitute.For<INetworkManager>()));
            resolver.AddBindings(new ReplaceInstanceBinder<IInterviewServiceManager>(Substitute.For<IInterviewServiceManager>()));
            resolver.AddBindings(new ReplaceInstanceBinder<ILightweightWebserverEngine>(Substitute.For<ILightweightWebserverEngine>()));
            resolver.AddBindings(new ReplaceInstanceBinder<IEnvironmentFuncs>(Substitute.For<IEnvironmentFuncs>()));
            resolver.AddBindings(new ReplaceInstanceBinder<IAppCenterEventTraker>(Substitute.For<IAppCenterEventTraker>()));
            resolver.AddBindings(new ReplaceInstanceBinder<ILogRecycler>(Substitute.For<ILogRecycler>()));
            resolver.AddBindings(new ReplaceInstanceBinder<IWebClientFactory>(new WebClientFactory(resolver)));

            var handler = Substitute.For<IClientHandler>();
            // The handler applies the flags it is given and creates a container when none is
            // passed, so the session always has one to keep cookies in.
            handler.CreateHttpClientHandler(Arg.Any<bool>(), Arg.Any<bool>(), Arg.Any<CookieContainer>())
                .Returns(c => new HttpClientHandler { UseCookies = c.ArgAt<bool>(0), AllowAutoRedirect = c.ArgAt<bool>(1), CookieContainer = c.ArgAt<CookieContainer>(2) ?? new CookieContainer() });
            var session = new HttpClientSession(new Uri(_server.BaseUrl), handler);
            resolver.AddBindings(new ReplaceInstanceBinder<IHttpClientSession>(session));
            // The download client shares the session's API client with the service clients below.
            resolver.AddBindings(new ReplaceInstanceBinder<IDownloadClient>(new DownloadClient(session.HttpClientForApi, Serilog.Core.Logger.None, retry, _host.Settings, resolver.Resolve<IFileAccess>())));
            // Every service client over the session's API client, as MauiProgram binds them.
            foreach (var client in typeof(SignInClient).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("Client") && t.GetConstructor(new[] { typeof(HttpClient) }) != null))
            {
                var instance = Activator.CreateInstance(client, session.HttpClientForApi);
                // One instance is bound under each of its interfaces that ends in "Client".
                foreach (var contract in client.GetInterfaces().Where(i => i.Name.EndsWith("Client")))
                {
                    // ReplaceInstanceBinder is generic, so the closed type for each contract is
                    // built by reflection.
                    resolver.AddBindings((IBindingProvider)Activator.CreateInstance(typeof(ReplaceInstanceBinder<>).MakeGenericType(contract), instance));
                }
            }
            // ClientSession is built after the loop, so the ISignInClient it resolves is the one
            // over the session's API client.
            resolver.AddBindings(new ReplaceInstanceBinder<IClientSession>(new ClientSession(_host.Settings, resolver.Resolve<IJsonConverter>(),
                resolver.Resolve<IWebClientFactory>(), resolver.Resolve<ISignInClient>(), resolver.Resolve<IProgressBar>(), session, resolver.Resolve<IAppCenterEventTraker>())));
        }

        public void Dispose()
        {
            _host.Dispose();
            _server.Dispose();
            Directory.Delete(_dataFolder, true);
        }

        private async Task<SyncResult> FullSyncAsync(bool isInitialLogOn)
        {
            // The syncing screen is the sync plugin: it hears the progress.
            var syncPlugin = Substitute.For<ISyncPlugin>();
            // Each call binds a fresh substitute, so the sync that follows reports only to this
            // one.
            _host.Resolver.AddBindings(new ReplaceInstanceBinder<ISyncPlugin>(syncPlugin));
            var result = await _host.Resolver.Resolve<ISyncFunction>().ExecuteAsync(new SyncParameters
            {
                SyncType = SyncType.Full,
                IsInitialLogOn = isInitialLogOn,
                CancellationToken = CancellationToken.None,
                SyncPlugin = syncPlugin
            });

            // The message carries the result code and the exception, so a failed sync shows its
            // cause.
            Assert.True(result.Status == Nfield.Capi.Client.Core.Commands.CommandStatusCode.Ok, result.SyncResultCode + " " + result.Exception);
            return result;
        }

        [Fact]
        public async Task AFullSyncBringsTheAssignedSurveyToTheDevice()
        {
            var signIn = await _host.Resolver.Resolve<IAuthenticationHandler>().AuthenticateToServerAsync("demo", "interviewer", "interviewer1");
            Assert.Equal(AuthenticationStatus.Success, signIn.Status);

            // This is the first sync after a server sign-in. The later sync in the upload test
            // passes false.
            await FullSyncAsync(true);

            Assert.Contains(_host.Resolver.Resolve<IGetSurveysFunction>().Execute(), s => s.SurveyId == "SampleSurvey");
            Assert.Equal(2, _host.Resolver.Resolve<Nfield.Capi.Client.Core.Repositories.ISamplingPointsRepository>().GetSamplingPoints("SampleSurvey").Count());
        }

        /// <summary>
        /// A result the interviewer ended on the device goes to the server with the next full sync,
        /// signed and built into interview data by the cmdlets the upload invokes by name.
        /// </summary>
        [Fact]
        public async Task AnEndedInterviewIsUploadedByTheNextFullSync()
        {
            await _host.Resolver.Resolve<IAuthenticationHandler>().AuthenticateToServerAsync("demo", "interviewer", "interviewer1");
            await FullSyncAsync(true);

            _host.Resolver.Resolve<Nfield.Capi.Client.Core.Repositories.IInterviewResultsRepository>().AddResult(new TordeRia.Nfield.Models.InterviewResult
            {
                SurveyId = "SampleSurvey",
                InterviewId = "interview-1",
                DomainId = _host.Resolver.Resolve<Nfield.Capi.Client.Core.ClientData.ICurrentUser>().DomainId,
                InterviewerId = "00000001",
                Reason = 18,
                IsModified = true,
                LastContactDate = DateTime.UtcNow
            });
            await FullSyncAsync(false);

            // The server files uploads by survey. Single requires exactly one uploaded result.
            var uploads = Directory.GetFiles(Path.Combine(_dataFolder, "Uploads", "InterviewResults", "SampleSurvey"));
            Assert.Contains("interview-1", File.ReadAllText(Assert.Single(uploads)));
        }

        /// <summary>
        /// The synced questionnaire runs: the engine is set up as the app's web server sets it up,
        /// an interview starts and its first screen renders.
        /// </summary>
        [Fact]
        public async Task AnInterviewOnTheSyncedSurveyStartsAndShowsItsFirstScreen()
        {
            await _host.Resolver.Resolve<IAuthenticationHandler>().AuthenticateToServerAsync("demo", "interviewer", "interviewer1");
            await FullSyncAsync(true);

            var resolver = _host.Resolver;
            // Both are singletons, so the engine initialized below is the same one the interview
            // runner resolves.
            resolver.AddBindings(new TypeBinder<Nancy.ViewEngines.IViewLocator>(typeof(Nfield.Capi.Client.Core.CompiledViewLocator), BindingBehavior.Singleton));
            resolver.AddBindings(new TypeBinder<TordeRia.Nfield.InterviewEngine.IEngine>(typeof(TordeRia.Nfield.InterviewEngine.Engine), BindingBehavior.Singleton));
            resolver.AddBindings(new ReplaceInstanceBinder<Nfield.Capi.Client.Core.Interviewing.ICapiPerformanceMeter>(Substitute.For<Nfield.Capi.Client.Core.Interviewing.ICapiPerformanceMeter>()));
            resolver.AddBindings(new ReplaceInstanceBinder<Nfield.Capi.Client.Core.Media.ICapiSoundRecorder>(Substitute.For<Nfield.Capi.Client.Core.Media.ICapiSoundRecorder>()));
            resolver.AddBindings(new ReplaceInstanceBinder<Nfield.Capi.Client.Core.Interviewing.ICapiOrientationProvider>(Substitute.For<Nfield.Capi.Client.Core.Interviewing.ICapiOrientationProvider>()));
            // Initialize is called on the concrete Engine type.
            var engine = (TordeRia.Nfield.InterviewEngine.Engine)resolver.Resolve<TordeRia.Nfield.InterviewEngine.IEngine>();
            engine.Initialize(new TordeRia.Nfield.InterviewEngine.EngineOptions
            {
                Stopwatch = resolver.Resolve<TordeRia.Nfield.InterviewEngine.Interfaces.IStopwatch>(),
                StopwatchFactory = resolver.Resolve<TordeRia.Nfield.InterviewEngine.Interfaces.IStopwatchFactory>(),
                SoundRecorder = resolver.Resolve<TordeRia.Nfield.InterviewEngine.ISoundRecorder>(),
                Logger = resolver.Resolve<TordeRia.Nfield.InterviewEngine.ILogger>(),
                QuotaOvershootCalculator = resolver.Resolve<TordeRia.Nfield.InterviewEngine.IQuotaOvershootCalculator>(),
                PerformanceMeter = resolver.Resolve<TordeRia.Nfield.InterviewEngine.IPerformanceMeter>(),
                OrientationProvider = resolver.Resolve<TordeRia.Nfield.InterviewEngine.IOrientationProvider>(),
                InterviewStateStorageStrategy = resolver.Resolve<TordeRia.Nfield.InterviewEngine.InterviewExecution.IInterviewStateStorageStrategy>(),
                LfqListAccessor = resolver.Resolve<TordeRia.Nfield.InterviewEngine.ILfqListAccessor>(),
                EngineStateHandling = TordeRia.Nfield.InterviewEngine.EngineStateHandling.FullRoundtripOnly,
                InterviewingMetrics = resolver.Resolve<TordeRia.Nfield.InterviewEngine.IInterviewingMetrics>(),
                RequestExecutor = resolver.Resolve<TordeRia.Nfield.InterviewEngine.Interfaces.IRequestExecutor>(),
                ExternalDataAccessor = resolver.Resolve<TordeRia.Nfield.InterviewEngine.IExternalDataAccessor>()
            });

            // What PrepareInterviewing's SetupCurrentInterviewRepository sets for a survey without addresses.
            var repository = resolver.Resolve<Nfield.Capi.Client.Core.Repositories.ICurrentInterviewRepository>();
            repository.SurveyId = "SampleSurvey";
            repository.InterviewId = "interview-2";
            repository.AddressSampleData = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            var runner = resolver.Resolve<Nfield.Capi.Client.Core.Interviewing.IInterviewRunner>();
            var domainId = resolver.Resolve<Nfield.Capi.Client.Core.ClientData.ICurrentUser>().DomainId;

            var location = runner.StartInterview("SampleSurvey", "00000001", domainId);
            // The location names the interview id set on the repository, which shows the runner
            // took it from there.
            Assert.True(location.Contains("interview-2"), location);
            var screen = runner.ContinueInterview("SampleSurvey", "interview-2");

            Assert.NotNull(screen.Screen);
        }
    }
}
