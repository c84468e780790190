using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using NSubstitute;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// Sign-in against the survey server stand-in on a loopback port: the first sign-in goes to the
    /// server, stores the user and opens the domain database with the server's key; later ones are
    /// checked on the device.
    /// </summary>
    public sealed class SignInTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and its own
        /// server data. Dispose deletes it.
        /// </summary>
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "core-server-" + Guid.NewGuid().ToString("N"));
        private readonly SurveyServer.SurveyServer _server;
        private readonly HttpClient _http;
        private readonly CoreHost _host = new CoreHost();

        public SignInTests()
        {
            var sample = Path.Combine(AppContext.BaseDirectory, "SampleData");
            // The server works on a copy of SampleData, so whatever it writes never reaches the
            // test output folder.
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(_dataFolder, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            // Port 0 lets the system pick a free loopback port. The listener is stopped so the
            // server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new SurveyServer.SurveyServer(port, _dataFolder);
            _server.Start();

            // All three service clients share this HttpClient and its cookie container, so cookies
            // set by one call go with the later ones.
            _http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(_server.BaseUrl) };
            // The user is stored under this URI, and FindUser below looks it up by the same one.
            _host.Settings.GetApiUri().Returns(new Uri(_server.BaseUrl));
            _host.Resolver.Resolve<IDeviceInformation>().AppVersionName.Returns("2.0");
            _host.Resolver.AddBindings(new ReplaceInstanceBinder<ISignInClient>(new SignInClient(_http)));
            _host.Resolver.AddBindings(new ReplaceInstanceBinder<IClientDbInfoClient>(new ClientDbInfoClient(_http)));
            _host.Resolver.AddBindings(new ReplaceInstanceBinder<ISigningKeyClient>(new SigningKeyClient(_http)));
        }

        /// <summary>
        /// The folder is deleted last, after the server that reads it has been disposed.
        /// </summary>
        public void Dispose()
        {
            _host.Dispose();
            _http.Dispose();
            _server.Dispose();
            Directory.Delete(_dataFolder, true);
        }

        [Fact]
        public async Task AServerSignInStoresTheUserSoThatTheNextSignInWorksOnTheDevice()
        {
            var handler = _host.Resolver.Resolve<IAuthenticationHandler>();

            var server = await handler.AuthenticateToServerAsync("demo", "interviewer", "interviewer1");
            Assert.Equal(AuthenticationStatus.Success, server.Status);
            Assert.Equal("00000001", server.User.InterviewerId);
            Assert.NotNull(_host.Resolver.Resolve<IUsersRepository>().FindUser("demo", "interviewer", new Uri(_server.BaseUrl)).Vault);

            // These checks run on the device only. A wrong password gives LocalSignInFailed, and a
            // user never stored gives LocalUserNotFound.
            Assert.Equal(AuthenticationStatus.LocalSignInFailed, handler.AuthenticateToLocalApp("demo", "interviewer", "wrong").Status);
            Assert.Equal(AuthenticationStatus.Success, handler.AuthenticateToLocalApp("demo", "interviewer", "interviewer1").Status);
            Assert.Equal(AuthenticationStatus.LocalUserNotFound, handler.AuthenticateToLocalApp("demo", "nobody", "x").Status);
        }

        [Fact]
        public async Task WrongCredentialsAreRefusedByTheServer()
        {
            var result = await _host.Resolver.Resolve<IAuthenticationHandler>().AuthenticateToServerAsync("demo", "interviewer", "wrong");

            Assert.Equal(AuthenticationStatus.ErrorServerWrongCredentials, result.Status);
        }
    }
}
