namespace ServiceClient.Tests
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Newtonsoft.Json.Linq;

    using TordeRia.Nfield.Capi.Interviewing.Service.Client;

    using Xunit;

    /// <summary>
    /// The service clients against the survey server stand-in on a loopback port, over a copy of
    /// its sample data folder.
    /// </summary>
    public sealed class ServiceClientTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own data folder,
        /// server and cookie jar.
        /// </summary>
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "surveyserver-" + Guid.NewGuid().ToString("N"));
        private readonly SurveyServer.SurveyServer _server;
        private readonly HttpClient _http;

        public ServiceClientTests()
        {
            // The sample data is copied so that uploads land in the copy and not in the build
            // output. The relative paths keep the folder layout the tests read back, such as
            // Surveys/SampleSurvey/questionnaire.qck.
            var sample = Path.Combine(AppContext.BaseDirectory, "SampleData");
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(_dataFolder, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            // Listening on port 0 lets the OS pick a free port. Stopping releases it for the
            // server, so it is free only until something else binds it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _server = new SurveyServer.SurveyServer(port, _dataFolder);
            _server.Start();
            // The cookie container keeps the session cookie from a sign-in for every later call on
            // this client. The other clients need that cookie to get through.
            _http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(_server.BaseUrl) };
        }

        public void Dispose()
        {
            // The data folder is deleted last, after the server that works on it has stopped.
            _http.Dispose();
            _server.Dispose();
            Directory.Delete(_dataFolder, true);
        }

        private Task<SignInResult> SignIn(string userName, string password)
        {
            // The domain "demo" is also the folder that log uploads are stored under.
            return new SignInClient(_http).PostAsync(
                new SignInModel { DomainName = "demo", Username = userName, Password = password, ClientVersion = "2.0" },
                CancellationToken.None);
        }

        [Fact]
        public async Task SignInWithTheRightPasswordOpensASession()
        {
            var result = await SignIn("interviewer", "interviewer1");

            Assert.Equal(SignInStatus.Success, result.Status);
            // This id comes from the sample data. The log upload test uses it again as a path
            // segment.
            Assert.Equal("00000001", result.InterviewerId);
            Assert.False(string.IsNullOrEmpty(result.SessionId));
            // The session cookie now lets the other clients through.
            Assert.NotEmpty(await new SurveysClient(_http).GetAllAsync(CancellationToken.None));
        }

        [Theory]
        [InlineData("interviewer", "wrong")]
        [InlineData("nobody", "interviewer1")]
        public async Task SignInWithWrongCredentialsIsRefused(string userName, string password)
        {
            var result = await SignIn(userName, password);

            Assert.Equal(SignInStatus.InvalidCredentials, result.Status);
            Assert.Null(result.SessionId);
            // Without a session the server refuses every call with 401.
            var error = await Assert.ThrowsAsync<ApiException>(() => new SurveysClient(_http).GetAllAsync(CancellationToken.None));
            Assert.Equal(401, error.StatusCode);
        }

        [Fact]
        public async Task SurveysAndSettingsDownload()
        {
            await SignIn("interviewer", "interviewer1");

            var survey = Assert.Single(await new SurveysClient(_http).GetAllAsync(CancellationToken.None));
            var details = await new SurveysClient(_http).GetAsync(survey.SurveyId, CancellationToken.None);
            var settings = await new SurveySettingsClient(_http).GetAsync(survey.SurveyId, CancellationToken.None);

            Assert.Equal("SampleSurvey", survey.SurveyId);
            Assert.Equal("EuroBarometerAdvanced", survey.SurveyType);
            Assert.Equal("Sample household survey", details.SurveyName);
            Assert.Equal(2, details.Translations.Count);
            Assert.Contains(settings, s => s.Setting == "Orientation" && s.Value == "Portrait" && s.SurveyId == "SampleSurvey");
            // Asking for the settings of a survey that is not in the list fails as an
            // ApiException.
            await Assert.ThrowsAsync<ApiException>(() => new SurveySettingsClient(_http).GetAsync("OtherSurvey", CancellationToken.None));
        }

        [Fact]
        public async Task QuickCodeDownloadMatchesTheSurveysHash()
        {
            await SignIn("interviewer", "interviewer1");
            var survey = Assert.Single(await new SurveysClient(_http).GetAllAsync(CancellationToken.None));

            using (var response = await new QuickCodeClient(_http).GetAsync(survey.SurveyId, CancellationToken.None))
            using (var content = new MemoryStream())
            {
                response.Stream.CopyTo(content);
                Assert.Equal(File.ReadAllBytes(Path.Combine(_dataFolder, "Surveys", "SampleSurvey", "questionnaire.qck")), content.ToArray());
                // The survey's hash is the MD5 of the file's bytes written as Base64, not hex. The
                // size is that file's length in bytes.
                Assert.Equal(Convert.ToBase64String(MD5.HashData(content.ToArray())), survey.QuickCodeMD5);
                Assert.Equal(content.Length, survey.QuickCodeSize);
            }
        }

        [Fact]
        public async Task DefaultTemplateDownloadMatchesTheSignInHash()
        {
            var signIn = await SignIn("interviewer", "interviewer1");

            using (var response = await new DefaultTemplateClient(_http).GetAsync(CancellationToken.None))
            using (var content = new MemoryStream())
            {
                response.Stream.CopyTo(content);
                Assert.Equal(Convert.ToBase64String(MD5.HashData(content.ToArray())), signIn.DefaultTemplateHash);
                // CopyTo left the stream at its end, so it is rewound before the archive reads it.
                content.Position = 0;
                Assert.Contains(new ZipArchive(content).Entries, e => e.FullName == "DefaultTemplate.dll");
            }
        }

        [Fact]
        public async Task ClientDbInfoGivesTheDomainDatabaseKey()
        {
            await SignIn("interviewer", "interviewer1");

            using (var response = await new ClientDbInfoClient(_http).GetAsync("db1"))
            using (var reader = new StreamReader(response.Stream))
            {
                // The body is a JSON string, so its quotes are stripped. What remains must be 64
                // upper-case hex digits, which is 32 bytes.
                var key = reader.ReadToEnd().Trim('"');
                Assert.Matches("^[0-9A-F]{64}$", key);
                // The key must equal the DatabaseKey of the first domain in domains.json.
                Assert.Equal((string)JArray.Parse(File.ReadAllText(Path.Combine(_dataFolder, "domains.json")))[0]["DatabaseKey"], key);
            }
        }

        [Fact]
        public async Task InterviewResultsUploadLandsInTheDataFolder()
        {
            await SignIn("interviewer", "interviewer1");
            var result = new JObject { ["InterviewId"] = "7", ["Answers"] = new JArray("1", "2") }.ToObject<InterviewResult>();

            (await new SurveysClient(_http).SignedDataAsync("req1", "SampleSurvey", new[] { result }, CancellationToken.None))?.Dispose();

            // Results are stored under Uploads/InterviewResults/<survey id>/<request id>.json, as
            // a JSON array of the posted results.
            var stored = JArray.Parse(File.ReadAllText(Path.Combine(_dataFolder, "Uploads", "InterviewResults", "SampleSurvey", "req1.json")));
            Assert.Equal("7", (string)stored[0]["InterviewId"]);
            Assert.Equal(2, stored[0]["Answers"].Count());
        }

        [Fact]
        public async Task FileUploadLandsInTheDataFolder()
        {
            await SignIn("interviewer", "interviewer1");
            var content = Encoding.UTF8.GetBytes("log line one\r\nlog line two");

            using (var stream = new MemoryStream(content))
            {
                // The stored path is built from the signed-in domain, the interviewer id given
                // here and the file name.
                await new CapiClientLogClient(_http).PostAsync("app.log", "00000001", "d", new FileParameter(stream, "app.log"), CancellationToken.None);
                // The caller's stream stays open, so it can still report what was sent.
                Assert.Equal(content.Length, stream.Position);
            }

            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_dataFolder, "Uploads", "CapiClientLog", "demo", "00000001", "app.log")));
        }
    }
}
