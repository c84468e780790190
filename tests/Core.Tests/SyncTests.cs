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
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("[", "[ { \"Setting\": \"SurveyPackageLiveETag\", \"Value\": \"1\" },"));
            // Each sampling point of a quota survey comes with its quota.
            var samplingPoints = Path.Combine(_dataFolder, "Surveys", "SampleSurvey", "samplingpoints.json");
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
            retry.RetryAsync(Arg.Any<Func<Task>>(), Arg.Any<int>()).Returns(async c =>
            {
                await c.Arg<Func<Task>>()().ConfigureAwait(false);
                return new RetryResult(RetryStatus.Succeeded, null);
            });
            resolver.AddBindings(new ReplaceInstanceBinder<IServiceRetryUtility>(retry));
            resolver.AddBindings(new ReplaceInstanceBinder<IProgressBar>(Substitute.For<IProgressBar>()));
            resolver.AddBindings(new ReplaceInstanceBinder<INetworkManager>(Substitute.For<INetworkManager>()));
            resolver.AddBindings(new ReplaceInstanceBinder<IInterviewServiceManager>(Substitute.For<IInterviewServiceManager>()));
            resolver.AddBindings(new ReplaceInstanceBinder<ILightweightWebserverEngine>(Substitute.For<ILightweightWebserverEngine>()));
            resolver.AddBindings(new ReplaceInstanceBinder<IEnvironmentFuncs>(Substitute.For<IEnvironmentFuncs>()));
            resolver.AddBindings(new ReplaceInstanceBinder<IAppCenterEventTraker>(Substitute.For<IAppCenterEventTraker>()));
            resolver.AddBindings(new ReplaceInstanceBinder<ILogRecycler>(Substitute.For<ILogRecycler>()));
            resolver.AddBindings(new ReplaceInstanceBinder<IWebClientFactory>(new WebClientFactory(resolver)));

            var handler = Substitute.For<IClientHandler>();
            handler.CreateHttpClientHandler(Arg.Any<bool>(), Arg.Any<bool>(), Arg.Any<CookieContainer>())
                .Returns(c => new HttpClientHandler { UseCookies = c.ArgAt<bool>(0), AllowAutoRedirect = c.ArgAt<bool>(1), CookieContainer = c.ArgAt<CookieContainer>(2) ?? new CookieContainer() });
            var session = new HttpClientSession(new Uri(_server.BaseUrl), handler);
            resolver.AddBindings(new ReplaceInstanceBinder<IHttpClientSession>(session));
            resolver.AddBindings(new ReplaceInstanceBinder<IDownloadClient>(new DownloadClient(session.HttpClientForApi, Serilog.Core.Logger.None, retry, _host.Settings, resolver.Resolve<IFileAccess>())));
            // Every service client over the session's API client, as MauiProgram binds them.
            foreach (var client in typeof(SignInClient).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("Client") && t.GetConstructor(new[] { typeof(HttpClient) }) != null))
            {
                var instance = Activator.CreateInstance(client, session.HttpClientForApi);
                foreach (var contract in client.GetInterfaces().Where(i => i.Name.EndsWith("Client")))
                {
                    resolver.AddBindings((IBindingProvider)Activator.CreateInstance(typeof(ReplaceInstanceBinder<>).MakeGenericType(contract), instance));
                }
            }
            resolver.AddBindings(new ReplaceInstanceBinder<IClientSession>(new ClientSession(_host.Settings, resolver.Resolve<IJsonConverter>(),
                resolver.Resolve<IWebClientFactory>(), resolver.Resolve<ISignInClient>(), resolver.Resolve<IProgressBar>(), session, resolver.Resolve<IAppCenterEventTraker>())));
        }

        public void Dispose()
        {
            _host.Dispose();
            _server.Dispose();
            Directory.Delete(_dataFolder, true);
        }

        [Fact]
        public async Task AFullSyncBringsTheAssignedSurveyToTheDevice()
        {
            var signIn = await _host.Resolver.Resolve<IAuthenticationHandler>().AuthenticateToServerAsync("demo", "interviewer", "interviewer1");
            Assert.Equal(AuthenticationStatus.Success, signIn.Status);

            // The syncing screen is the sync plugin: it hears the progress.
            var syncPlugin = Substitute.For<ISyncPlugin>();
            _host.Resolver.AddBindings(new ReplaceInstanceBinder<ISyncPlugin>(syncPlugin));
            var result = await _host.Resolver.Resolve<ISyncFunction>().ExecuteAsync(new SyncParameters
            {
                SyncType = SyncType.Full,
                IsInitialLogOn = true,
                CancellationToken = CancellationToken.None,
                SyncPlugin = syncPlugin
            });

            Assert.True(result.Status == Nfield.Capi.Client.Core.Commands.CommandStatusCode.Ok, result.SyncResultCode + " " + result.Exception);
            Assert.Contains(_host.Resolver.Resolve<IGetSurveysFunction>().Execute(), s => s.SurveyId == "SampleSurvey");
            Assert.Equal(2, _host.Resolver.Resolve<Nfield.Capi.Client.Core.Repositories.ISamplingPointsRepository>().GetSamplingPoints("SampleSurvey").Count());
        }
    }
}
