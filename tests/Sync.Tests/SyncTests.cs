using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Repositories;
using Xunit;

namespace Sync.Tests
{
    public sealed class SyncTests
    {
        [Fact]
        public async Task FullSyncFillsTheDomainDatabaseAndFiles()
        {
            using (var host = new SyncHost())
            {
                await host.SignInAsync();

                var result = await host.SyncAsync(true);

                Assert.True(result.Status == CommandStatusCode.Ok, result.Exception?.ToString());
                var r = host.Resolver;
                Assert.Equal("Sample household survey", r.Resolve<ISurveysRepository>().FindSurvey(SyncHost.SurveyId).SurveyName);
                Assert.Equal(new[] { "SP01", "SP02" }, r.Resolve<ISamplingPointsRepository>().GetSamplingPoints(SyncHost.SurveyId).Select(p => p.SamplingPointId).OrderBy(x => x));
                Assert.Equal(3, r.Resolve<IAddressesRepository>().GetAddresses(SyncHost.SurveyId, "SP01").Count());
                Assert.Contains(r.Resolve<IResponseCodesRepository>().FetchResponseCodesForDomain(), c => c.Code == 201);
                Assert.True(File.Exists(Path.Combine(host.Paths.RootPath, SyncHost.SurveyId + ".qck")));
                Assert.True(File.Exists(Path.Combine(host.Paths.SurveyInstructionsPath, SyncHost.SurveyId + ".pdf")));
                Assert.True(File.Exists(host.Paths.DefaultTemplateDllFile));
                Assert.NotNull(r.Resolve<IGetLastFullSyncFunction>().Execute(true));
                Assert.Contains("\"SyncType\":\"Full\",\"IsSuccessful\":true", File.ReadAllText(Path.Combine(host.DataFolder, "Uploads", "SyncStatus.log")));
            }
        }
    }
}
