using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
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
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sync.Tests
{
    /// <summary>
    /// The survey server stand-in on a loopback port over a copy of its sample data, and the core
    /// joined as the app joins it: the bootstrapper scans the app's assemblies (less the MAUI ones),
    /// then the device's parts and the service clients are bound as MauiProgram binds
    /// them, with every device file in a temporary folder.
    /// </summary>
    public sealed class SyncHost : IDisposable
    {
        public const string DomainName = "demo";
        public const string UserName = "interviewer";
        public const string Password = "interviewer1";
        public const string SurveyId = "SampleSurvey";

        private readonly IDisposable _bootstrapper;
        private SurveyServer.SurveyServer _server;

        public SyncHost()
        {
            // Root holds both the server and device folders, so one delete removes everything.
            Root = Path.Combine(Path.GetTempPath(), "sync-tests-" + Guid.NewGuid().ToString("N"));
            DataFolder = Path.Combine(Root, "server");
            // The server must be running before AddBindingsForServiceClients, which reads its URL
            // through the settings.
            CopySampleData(DataFolder);
            StartServer();

            // The bootstrapper is disposed first on teardown.
            _bootstrapper = new TestBootstrapper().Bootstrap();
            Resolver = DependencyResolverProvider.Current;
            var device = Path.Combine(Root, "device");
            var environmentInfo = Substitute.For<IEnvironmentInfo>();
            environmentInfo.ExternalStoragePath.Returns(device);
            environmentInfo.PublicImagesFolder.Returns(Path.Combine(device, "images"));
            // Reporting the largest size keeps every free-space check from failing.
            environmentInfo.AvailableStorageSpace.Returns(long.MaxValue);
            // Each database is a file named after its argument, under device/databases.
            environmentInfo.GetDatabasePath(Arg.Any<string>()).Returns(c => Path.Combine(device, "databases", c.Arg<string>() + ".db"));
            var deviceInformation = Substitute.For<IDeviceInformation>();
            deviceInformation.AppVersionName.Returns("2.0");
            var environmentFuncs = Substitute.For<IEnvironmentFuncs>();
            // Encoding is plain URI escaping, as Uri.EscapeDataString does it.
            environmentFuncs.Encode(Arg.Any<string>()).Returns(c => Uri.EscapeDataString(c.Arg<string>()));
            Settings = Substitute.For<ISettingsManager>();
            // The URL is read from the server on every call, not captured once.
            Settings.GetApiUri().Returns(c => new Uri(_server.BaseUrl));
            // Empty lists mean that no survey and no sampling point is blocked.
            Settings.GetBlockedSurveys().Returns(new List<KeyValuePair<string, string>>());
            Settings.GetBlockedSamplingPoints().Returns(new List<KeyValuePair<string, string>>());
            var network = Substitute.For<INetworkManager>();
            // The network is always reported as available.
            network.IsConnectionAvailable.Returns(true);
            var retry = Substitute.For<IServiceRetryUtility>();
            // The action runs once and success is reported. An exception from the action faults
            // the returned task, so failures surface at once and are never retried.
            retry.RetryAsync(Arg.Any<Func<Task>>(), Arg.Any<int>()).Returns(async c =>
            {
                await c.Arg<Func<Task>>()().ConfigureAwait(false);
                return new RetryResult(RetryStatus.Succeeded, null);
            });
            var logger = Serilog.Core.Logger.None;

            // These bindings are added after the assembly scan and replace what it bound.
            Resolver.AddBindings(new ReplaceInstanceBinder<Serilog.ILogger>(logger));
            Resolver.AddBindings(new ReplaceInstanceBinder<ILogRecycler>(Substitute.For<ILogRecycler>()));
            Resolver.AddBindings(new ReplaceInstanceBinder<IEnvironmentInfo>(environmentInfo));
            Resolver.AddBindings(new ReplaceInstanceBinder<IDeviceInformation>(deviceInformation));
            Resolver.AddBindings(new ReplaceInstanceBinder<IEnvironmentFuncs>(environmentFuncs));
            Resolver.AddBindings(new ReplaceInstanceBinder<IAppCenterEventTraker>(Substitute.For<IAppCenterEventTraker>()));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISettingsManager>(Settings));
            Resolver.AddBindings(new ReplaceInstanceBinder<INetworkManager>(network));
            // The real PathProvider is built from the replaced environment, so every device file
            // goes under Root. It is bound after IEnvironmentInfo and uses the scanned
            // IFeatureToggleService.
            Resolver.AddBindings(new ReplaceInstanceBinder<IPathProvider>(
                new PathProvider(Resolver.Resolve<IFeatureToggleService>(), logger, environmentInfo, environmentFuncs)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IProgressBar>(Substitute.For<IProgressBar>()));
            Resolver.AddBindings(new ReplaceInstanceBinder<IServiceRetryUtility>(retry));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISyncPlugin>(Substitute.For<ISyncPlugin>()));
            // The interview web server's parts (the app's EmbedIO server stands in for both), not
            // started here.
            Resolver.AddBindings(new ReplaceInstanceBinder<IInterviewServiceManager>(Substitute.For<IInterviewServiceManager>()));
            Resolver.AddBindings(new ReplaceInstanceBinder<ILightweightWebserverEngine>(Substitute.For<ILightweightWebserverEngine>()));
            Resolver.AddBindings(new ReplaceInstanceBinder<ILocationManager>(Substitute.For<ILocationManager>()));
            // The service clients come last, because they resolve the settings, retry, progress
            // bar and event tracker bound above.
            AddBindingsForServiceClients();
        }

        public string Root { get; }

        /// <summary>The server's data folder.</summary>
        public string DataFolder { get; }

        public IDependencyResolver Resolver { get; }

        public ISettingsManager Settings { get; }

        public PathProvider Paths => (PathProvider)Resolver.Resolve<IPathProvider>();

        /// <summary>
        /// Signs in on the server as the sign-in page does.
        /// </summary>
        public async Task SignInAsync()
        {
            var result = await Resolver.Resolve<ISignInFunction>().ExecuteAsync(
                new SignInParameter { DomainName = DomainName, UserName = UserName, Password = Password }).ConfigureAwait(false);
            Assert.Equal(AuthenticationStatus.Success, result.Status);
        }

        /// <summary>
        /// Runs a sync as the syncing page does, with the syncing screen's plugin.
        /// </summary>
        public Task<SyncResult> SyncAsync(bool isInitialLogOn)
        {
            return Resolver.Resolve<ISyncFunction>().ExecuteAsync(new SyncParameters
            {
                IsInitialLogOn = isInitialLogOn,
                SyncPlugin = Resolver.Resolve<ISyncPluginProvider>().CurrentSyncPlugin
            });
        }

        public void StopServer()
        {
            _server.Dispose();
        }

        public void Dispose()
        {
            // The order matters: the bootstrapper, then the server, then the cleared SQLite pools.
            // Pooled connections would otherwise still hold the database files when the folder is
            // deleted. An IOException is swallowed so that a file still in use does not fail the
            // test.
            _bootstrapper.Dispose();
            _server.Dispose();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        private void StartServer()
        {
            // Once stopped, the port has no listener; the server then binds it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new SurveyServer.SurveyServer(port, DataFolder);
            _server.Start();
        }

        private static void CopySampleData(string dataFolder)
        {
            var sample = Path.Combine(AppContext.BaseDirectory, "SampleData");
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(dataFolder, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

        }

        /// <summary>
        /// As MauiProgram.AddBindingsForServiceClients: one HTTP session for every client.
        /// </summary>
        private void AddBindingsForServiceClients()
        {
            var settingsManager = Resolver.Resolve<ISettingsManager>();
            // One handler and one session serve every client, so the cookie from the sign-in
            // reaches them all.
            var clientHandler = new PlainClientHandler();
            // GetApiUri is called here, once, so _server must already be set.
            var httpClientSession = new HttpClientSession(settingsManager.GetApiUri(), clientHandler);
            var http = httpClientSession.HttpClientForApi;
            var downloadClient = new DownloadClient(http, Serilog.Core.Logger.None, Resolver.Resolve<IServiceRetryUtility>(), settingsManager, Resolver.Resolve<IFileAccess>());
            Resolver.AddBindings(new ReplaceInstanceBinder<IClientHandler>(clientHandler));
            Resolver.AddBindings(new ReplaceInstanceBinder<IHttpClientSession>(httpClientSession));
            Resolver.AddBindings(new ReplaceInstanceBinder<IDownloadClient>(downloadClient));
            Resolver.AddBindings(new ReplaceInstanceBinder<IAssignmentsClient>(new AssignmentsClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ICapiClientLogClient>(new CapiClientLogClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ICapturedMediaClient>(new CapturedMediaClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IClientDbInfoClient>(new ClientDbInfoClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IClientMasterDatabaseClient>(new ClientMasterDatabaseClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IDefaultTemplateClient>(new DefaultTemplateClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IFeatureTogglesClient>(new FeatureTogglesClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IInterviewerInstructionsFileClient>(new InterviewerInstructionsFileClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IParaDataClient>(new ParaDataClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IQuickCodeClient>(new QuickCodeClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IRawClientDatabaseClient>(new RawClientDatabaseClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IResponseCodesClient>(new ResponseCodesClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISamplingPointImagesClient>(new SamplingPointImagesClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISamplingPointsClient>(new SamplingPointsClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISignInClient>(new SignInClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISigningKeyClient>(new SigningKeyClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISurveyMediaClient>(new SurveyMediaClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISurveyResponseCodesClient>(new SurveyResponseCodesClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISurveysClient>(new SurveysClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISurveySettingsClient>(new SurveySettingsClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ISyncStatusClient>(new SyncStatusClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<ITemplatesClient>(new TemplatesClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IThemesClient>(new ThemesClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IUnexpectedErrorsLogClient>(new UnexpectedErrorsLogClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IVaultedFilesClient>(new VaultedFilesClient(http)));
            Resolver.AddBindings(new ReplaceInstanceBinder<IWorkPackageClient>(new WorkPackageClient(http)));
            // The ClientSession is built after ISignInClient is bound, because it resolves it.
            var clientSession = new ClientSession(settingsManager, Resolver.Resolve<TordeRia.Json.IJsonConverter>(), Resolver.Resolve<IWebClientFactory>(),
                Resolver.Resolve<ISignInClient>(), Resolver.Resolve<IProgressBar>(), httpClientSession, Resolver.Resolve<IAppCenterEventTraker>());
            Resolver.AddBindings(new ReplaceInstanceBinder<IClientSession>(clientSession));
        }

        /// <summary>The device's HTTP handler: a plain one.</summary>
        private sealed class PlainClientHandler : IClientHandler
        {
            public HttpClientHandler CreateHttpClientHandler(bool useCookies, bool allowAutoRedirect, CookieContainer cookieContainer)
            {
                // The cookie container passed in is used as it is, so all clients of the session
                // share its cookies.
                return new HttpClientHandler { UseCookies = useCookies, AllowAutoRedirect = allowAutoRedirect, CookieContainer = cookieContainer };
            }
        }

        private sealed class TestBootstrapper : CapiClientBootstrapper
        {
            /// <summary>
            /// These are the app's assemblies without the MAUI ones. Assembly.Load throws if one of
            /// them is not in the test output.
            /// </summary>
            protected override IEnumerable<IBindingProvider> CreateBindingsToLoad()
            {
                yield return new AssemblyBinder(Assembly.Load("TordeRia.Utilities.Core.Monodroid"));
                yield return new AssemblyBinder(Assembly.Load("TordeRia.Utilities.Extensions.Monodroid"));
                yield return new AssemblyBinder(Assembly.Load("TordeRia.Nfield.Core.Shared"));
                yield return new AssemblyBinder(Assembly.Load("TordeRia.Nfield.TemplateHelpers.Android"));
                yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core"));
                yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.DataAccess"));
                yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.MasterDatabase"));
                yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.DomainDatabase"));
            }
        }
    }
}
