using System;
using System.IO;
using System.Threading.Tasks;
using AndroidHost;
using Nfield.Capi.Client;
using Xunit;

namespace Start.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task The_app_started_through_MauiMainApplication_shows_the_sign_in_page()
        {
            var dataFolder = Directory.CreateTempSubdirectory("start-tests").FullName;
            var host = Host.Install(dataFolder, typeof(MauiMainApplication).Assembly);

            await host.Looper.Run(() => Program.StartApp(host));

            var screen = await host.WaitFor("button \"Sign in\"", TimeSpan.FromSeconds(60));
            Assert.StartsWith("== Sign in ==", screen);
            Assert.Contains("entry \"Username\"", screen);
            Assert.Contains("entry \"Password\"", screen);
        }
    }
}
