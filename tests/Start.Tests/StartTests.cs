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

            // No server URL yet: the sign-in page asks for one, and Ok leads to the network settings.
            var screen = await host.WaitFor("ALERT No target URL to sign in.", TimeSpan.FromSeconds(60));
            Assert.StartsWith("== Sign in ==", screen);
            Assert.Null(await host.Execute("tap 1"));
            await host.WaitFor("== Network ==", TimeSpan.FromSeconds(60));
        }
    }
}
