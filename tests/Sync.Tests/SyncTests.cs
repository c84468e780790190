using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Xunit;

namespace Sync.Tests
{
    /// <summary>
    /// Each test builds its own SyncHost, signs in and runs a full sync first, so no test depends
    /// on another's state.
    /// </summary>
    public sealed class SyncTests
    {
        [Fact]
        public async Task FullSyncFillsTheDomainDatabaseAndFiles()
        {
            using (var host = new SyncHost())
            {
                await host.SignInAsync();
                // The closed log is written before the sync so that the upload check further down
                // can find it under the domain's upload folder.
                var logs = host.Paths.PathForDomainLogs(host.Resolver.Resolve<ICurrentUser>().DomainId);
                Directory.CreateDirectory(logs);
                File.WriteAllText(Path.Combine(logs, "1.2.closed"), "log");

                var result = await host.SyncAsync(true);

                // Assert.True with the exception text is used so that a failed sync shows its
                // cause rather than just the status.
                Assert.True(result.Status == CommandStatusCode.Ok, result.Exception?.ToString());
                // The closed log must appear under Uploads/CapiClientLog for this domain, keeping
                // its file name.
                Assert.True(File.Exists(Path.Combine(host.DataFolder, "Uploads", "CapiClientLog", SyncHost.DomainName, "00000001", "1.2.closed")));
                var r = host.Resolver;
                Assert.Equal("Sample household survey", r.Resolve<ISurveysRepository>().FindSurvey(SyncHost.SurveyId).SurveyName);
                Assert.Equal(new[] { "SP01", "SP02" }, r.Resolve<ISamplingPointsRepository>().GetSamplingPoints(SyncHost.SurveyId).Select(p => p.SamplingPointId).OrderBy(x => x));
                Assert.Equal(3, r.Resolve<IAddressesRepository>().GetAddresses(SyncHost.SurveyId, "SP01").Count());
                Assert.Contains(r.Resolve<IResponseCodesRepository>().FetchResponseCodesForDomain(), c => c.Code == 201);
                Assert.True(File.Exists(Path.Combine(host.Paths.RootPath, SyncHost.SurveyId + ".qck")));
                Assert.True(File.Exists(Path.Combine(host.Paths.SurveyInstructionsPath, SyncHost.SurveyId + ".pdf")));
                Assert.True(File.Exists(host.Paths.DefaultTemplateDllFile));
                Assert.NotNull(r.Resolve<IGetLastFullSyncFunction>().Execute(true));
                // Only the log's text is checked, so this depends on the exact JSON formatting
                // with no spaces.
                Assert.Contains("\"SyncType\":\"Full\",\"IsSuccessful\":true", File.ReadAllText(Path.Combine(host.DataFolder, "Uploads", "SyncStatus.log")));
            }
        }

        [Fact]
        public async Task ASecondSyncBringsAChangeOnTheServer()
        {
            using (var host = new SyncHost())
            {
                await host.SignInAsync();
                Assert.Equal(CommandStatusCode.Ok, (await host.SyncAsync(true)).Status);
                // Editing the survey's files in the data folder stands in for a change on the
                // server. The later sync, run with false, must still bring in the new name and
                // SP03.
                var survey = Path.Combine(host.DataFolder, "Surveys", SyncHost.SurveyId);
                var details = JObject.Parse(File.ReadAllText(Path.Combine(survey, "survey.json")));
                details["SurveyName"] = "Renamed survey";
                File.WriteAllText(Path.Combine(survey, "survey.json"), details.ToString());
                var points = JArray.Parse(File.ReadAllText(Path.Combine(survey, "samplingpoints.json")));
                points.Add(new JObject { ["SamplingPointId"] = "SP03", ["Name"] = "Church Road", ["FieldworkOfficeId"] = "FO1", ["FieldworkOfficeName"] = "Town office" });
                File.WriteAllText(Path.Combine(survey, "samplingpoints.json"), points.ToString());

                var result = await host.SyncAsync(false);

                Assert.True(result.Status == CommandStatusCode.Ok, result.Exception?.ToString());
                Assert.Equal("Renamed survey", host.Resolver.Resolve<ISurveysRepository>().FindSurvey(SyncHost.SurveyId).SurveyName);
                Assert.NotNull(host.Resolver.Resolve<ISamplingPointsRepository>().FindSamplingPoint(SyncHost.SurveyId, "SP03"));
            }
        }

        [Fact]
        public async Task AFinishedInterviewIsUploadedToTheServer()
        {
            using (var host = new SyncHost())
            {
                await host.SignInAsync();
                Assert.Equal(CommandStatusCode.Ok, (await host.SyncAsync(true)).Status);
                var address = new AddressIdentifier { SurveyId = SyncHost.SurveyId, SamplingPointId = "SP01", AddressId = "A0101", InterviewerId = host.Resolver.Resolve<ICurrentUser>().InterviewerId };
                Assert.True(host.Resolver.Resolve<ISetResponseCodeFunction>().Execute(address, new SurveyResponseCodeModel { ResponseCode = 201, IsDefinite = true }));
                // The id is read before the sync because the upload removes the local result, as
                // the last assertion checks.
                var interviewId = host.Resolver.Resolve<IInterviewResultsRepository>().FindResultByAddressId("A0101", "SP01", SyncHost.SurveyId).InterviewId;

                var result = await host.SyncAsync(false);

                Assert.True(result.Status == CommandStatusCode.Ok, result.Exception?.ToString());
                var uploads = Directory.GetFiles(Path.Combine(host.DataFolder, "Uploads", "InterviewResults", SyncHost.SurveyId));
                // The interview counts as uploaded when any upload file for the survey contains
                // its id.
                Assert.Contains(uploads, file => File.ReadAllText(file).Contains(interviewId));
                Assert.Null(host.Resolver.Resolve<IInterviewResultsRepository>().FindResultByInterviewId(interviewId));
            }
        }

        [Fact]
        public async Task ACompletedInterviewUploadedAtASyncComesBackCountedAtTheNext()
        {
            using (var host = new SyncHost())
            {
                await host.SignInAsync();
                Assert.Equal(CommandStatusCode.Ok, (await host.SyncAsync(true)).Status);
                var r = host.Resolver;
                // With QuotaLevels RootLevelId and L1, the result counts once overall and once in
                // L1, giving the expected counts of 1 and [1, 0].
                var completed = new TordeRia.Nfield.Models.InterviewResult
                {
                    DomainId = r.Resolve<ICurrentUser>().DomainId, InterviewerId = r.Resolve<ICurrentUser>().InterviewerId, SurveyId = SyncHost.SurveyId,
                    InterviewId = Guid.NewGuid().ToString("N"), SamplingPointId = "SP02", Reason = 18, QuotaLevels = "[\"RootLevelId\",\"L1\"]"
                };
                r.Resolve<IInterviewResultsRepository>().AddResult(completed);
                // The local count is raised here as well. The final count of 1, not 2, shows that
                // the counts brought back by the next sync do not add to it.
                r.Resolve<ISurveyCountUpdate>().UpdateSurveyCounts(completed, r.Resolve<ISurveysRepository>().FindSurvey(SyncHost.SurveyId), isIncrement: true);
                // This sync only uploads the result. The counts are checked after the following
                // one.
                Assert.Equal(CommandStatusCode.Ok, (await host.SyncAsync(false)).Status);

                var result = await host.SyncAsync(false);

                Assert.True(result.Status == CommandStatusCode.Ok, result.Exception?.ToString());
                var quota = r.Resolve<ISamplingPointsRepository>().FindSamplingPoint(SyncHost.SurveyId, "SP02").Quota;
                Assert.Equal(1, quota.SuccessfulCount);
                Assert.Equal(new[] { 1, 0 }, quota.Attributes.Single().Levels.Select(l => l.SuccessfulCount));
            }
        }

        [Fact]
        public async Task AnUnreachableServerGivesASyncErrorAndLeavesTheData()
        {
            using (var host = new SyncHost())
            {
                await host.SignInAsync();
                Assert.Equal(CommandStatusCode.Ok, (await host.SyncAsync(true)).Status);
                // With the server stopped, the sync must report ServerError and leave the rows and
                // names from the full sync unchanged.
                host.StopServer();

                var result = await host.SyncAsync(false);

                Assert.Equal(CommandStatusCode.Error, result.Status);
                Assert.Equal(SyncResultCode.ServerError, result.SyncResultCode);
                Assert.Equal("Sample household survey", host.Resolver.Resolve<ISurveysRepository>().FindSurvey(SyncHost.SurveyId).SurveyName);
                Assert.Equal(3, host.Resolver.Resolve<IAddressesRepository>().GetAddresses(SyncHost.SurveyId, "SP01").Count());
            }
        }

        [Fact]
        public async Task AnEndedInterviewStartsTheAutomaticSyncAfterSignIn()
        {
            using (var host = new SyncHost())
            {
                var settings = Path.Combine(host.DataFolder, "Surveys", SyncHost.SurveyId, "settings.json");
                // Replace only works if the text matches settings.json exactly, spacing included.
                // Otherwise the file is left as is, automatic sync stays off and the wait below
                // times out.
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"AutomaticSynchronization\", \"Value\": \"False\"", "\"AutomaticSynchronization\", \"Value\": \"True\""));
                await host.SignInAsync();
                Assert.Equal(CommandStatusCode.Ok, (await host.SyncAsync(true)).Status);

                host.Resolver.Resolve<ICmdletInvoker>().InvokeCmdlet("KickoffAutoSync", new { SurveyId = SyncHost.SurveyId });

                var log = Path.Combine(host.DataFolder, "Uploads", "SyncStatus.log");
                // Automatic sync runs in the background, so the log is polled for up to 20
                // seconds. The full sync above has already created the log, so ReadAllText finds
                // the file.
                Assert.True(SpinWait.SpinUntil(() => File.ReadAllText(log).Contains("\"SyncType\":\"Auto\""), TimeSpan.FromSeconds(20)));
            }
        }
    }
}
