using System.IO;
using System.Linq;
using System.Threading.Tasks;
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
                var survey = host.Resolver.Resolve<ISurveysRepository>().FindSurvey(SyncHost.SurveyId);
                Assert.Equal("Sample household survey", survey.SurveyName);
                Assert.True(File.Exists(Path.Combine(host.Paths.RootPath, SyncHost.SurveyId + ".qck")));
            }
        }
    }
}
