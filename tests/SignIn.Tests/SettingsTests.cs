using System.Net;
using System.Reflection;
using System.Text;
using AndroidHost;
using Microsoft.Maui.Storage;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui;
using Nfield.Capi.Client.Maui.Managers;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Models.Settings;
using Nfield.Capi.Client.Maui.ViewModels.Settings;
using Nfield.Capi.Client.Maui.Views;
using Nfield.Capi.Client.Maui.Views.Settings;
using Xunit;

namespace SignIn.Tests;

public class SettingsTests
{
    /// <summary>
    /// This is the one app shared with the sign-in tests. Settings changed here stay changed for
    /// them.
    /// </summary>
    private readonly AppFixture _app = AppFixture.Current;

    /// <summary>
    /// Every setting on the three settings tabs, changed through the page's own commands, is read
    /// back by a new settings manager after the host's preferences are loaded again from its files,
    /// as after a restart.
    /// </summary>
    [Fact]
    public void SettingsChangedOnTheirPagesAreReadBackAfterARestart()
    {
        // The tabs are expected in the order Network, Fieldwork, Diagnostics. Any other order
        // fails the casts.
        var tabs = (SettingsTabbedPage)_app.Run(() => _app.Resolver.Resolve<INavigationPagesList>().GetPage(NavigationItemId.Settings).CurrentPage);
        var network = (SettingsNetworkPage)tabs.Children[0];
        var fieldwork = (SettingsFieldworkPage)tabs.Children[1];
        var diagnostics = (SettingsDiagnosticsPage)tabs.Children[2];
        var diagnosticsModel = (SettingsDiagnosticsViewModel)diagnostics.BindingContext;
        // Option throws if the value is not among the selector's options.
        var europe = Option(network._viewModel.ServerSetting, "https://europe.survey-server.example/");
        // The device sign-in domain read back after the restart is expected to equal this domain
        // name.
        _app.CurrentUser.DomainName = "demo";
        _app.CurrentUser.IsSupervisor = true;

        _app.Run(() =>
        {
            network.SyncModeSettingCommand.Execute(Option(network._viewModel.SyncModeSetting, "high"));
            fieldwork.CopyAddressSettingCommand.Execute(EventArgs.Empty);
            fieldwork.KeyboardBehaviorClickSettingCommand.Execute(EventArgs.Empty);
            fieldwork.ScrollToPreviousSettingCommand.Execute(EventArgs.Empty);
            fieldwork.UseOldQuotaPageClickSettingCommand.Execute(EventArgs.Empty);
            diagnostics.LoggingLevelSettingCommand.Execute(Option(diagnosticsModel.LoggingLevelSetting, "debug"));
            diagnostics.SyncDBSettingCommand.Execute(EventArgs.Empty);
            diagnostics.SetSupervisorStatus();
            diagnostics.DediceIdSettingChangedCommand.Execute(new TextChangedEventArgs(string.Empty, "tablet-7"));
            // The check box's value is set on the model before its command runs, as a tap on the
            // box would do.
            diagnosticsModel.DeviceSignInSetting.Value = true;
            diagnostics.DeviceSignInSettingChangedCommand.Execute(new CheckedChangedEventArgs(true));
            // This step runs last because choosing a server signs out and clears the current
            // user's domain name.
            network.ServerSettingCommand.Execute(europe);
        });
        // Choosing a server signs out.
        Assert.True(_app.Until(() => _app.CurrentUser.DomainName == null));

        var restarted = Restart();
        Assert.Equal("https://europe.survey-server.example/", restarted.GetSetting(SettingKey.ApiUrl));
        Assert.Equal("high", restarted.GetSetting(SettingKey.SyncMode));
        Assert.True(restarted.GetBool(SettingKey.CopyAddress));
        Assert.True(restarted.GetBool(SettingKey.InterviewingKeyboardBehavior));
        Assert.True(restarted.GetBool(SettingKey.ScrollToPrevious));
        Assert.True(restarted.GetBool(SettingKey.UseOldQuotaPage));
        Assert.Equal("debug", restarted.GetSetting(SettingKey.LoggingValue));
        Assert.True(restarted.GetBool(SettingKey.SyncDb));
        Assert.Equal("tablet-7", restarted.GetSetting(SettingKey.EditDeviceId));
        Assert.True(restarted.GetBool(SettingKey.IsDeviceSignIn));
        Assert.Equal("demo", restarted.GetSetting(SettingKey.DeviceSignInDomain));
    }

    /// <summary>
    /// About shows the version, the device id and the privacy policy, and the new-version check
    /// reads the app store page the settings name (here a page on this machine).
    /// </summary>
    [Fact]
    public void AboutShowsTheVersionDeviceIdAndANewerVersionFromTheStorePageSetting()
    {
        using var store = new HttpListener();
        var url = $"http://127.0.0.1:{AppFixture.FreePort()}/";
        store.Prefixes.Add(url);
        store.Start();
        // The listener task is not awaited. It ends when the using block stops the listener.
        _ = Task.Run(async () =>
        {
            // The body holds a privacy-policy address and, after the bracketed entries, the
            // version the test expects in NewVersion.
            var page = Encoding.UTF8.GetBytes("<html>www.survey-vendor.example/capi-app-user-privacy-policy\"]]][[[a]]][[[b]]][[[c]]][[[\"99.1.0\"]]]</html>");
            while (store.IsListening)
            {
                var context = await store.GetContextAsync();
                await context.Response.OutputStream.WriteAsync(page);
                context.Response.Close();
            }
        });
        _app.Settings.SetSetting(SettingKey.AppRepository, url);
        _app.Settings.SetSetting(SettingKey.EditDeviceId, "tablet-9");
        _app.Resolver.Resolve<IEnvironmentFuncs>().InitApiClientSession();

        var about = (AboutViewModel)_app.Run(() => _app.Resolver.Resolve<INavigationPagesList>().GetPage(NavigationItemId.About).CurrentPage.BindingContext);
        // This is called directly, because no window makes the page appear.
        about.FillVersionAndDeviceInfo();

        Assert.Equal(_app.Resolver.Resolve<IDeviceInformation>().AppVersionName, about.AppVersion);
        Assert.Equal("tablet-9", about.DeviceId);
        Assert.True(Uri.IsWellFormedUriString(about.PrivacyPolicyUri, UriKind.Absolute));
        Assert.Contains("99.1.0", about.NewVersion);
    }

    /// <summary>
    /// Single throws when the value is missing or appears twice.
    /// </summary>
    private static SettingSelectorOption Option(SettingSelector setting, string value) =>
        setting.Options.Cast<SettingSelectorOption>().Single(o => o.Value == value);

    /// <summary>
    /// The host's preferences loaded again from its data folder, and the app's settings manager
    /// built over them as at start.
    /// </summary>
    private ISettingsManager Restart()
    {
        // A new FilePreferences reads the files in shared_prefs again, so only values written to
        // disk can come back.
        var preferences = new FilePreferences(Path.Combine(_app.DataFolder, "shared_prefs"));
        // SetDefault is looked up at any visibility and swaps the preferences that Preferences
        // hands out for these reloaded ones.
        typeof(Preferences).GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new object[] { preferences });
        var build = int.Parse(VersionTracking.CurrentBuild);
        // The current build is passed for both build arguments.
        return new SettingsManager(Serilog.Log.Logger, _app.Resolver.Resolve<ISecuredStorageWrapper>(), _app.Resolver.Resolve<IPreferencesWrapper>(), build, build);
    }
}
