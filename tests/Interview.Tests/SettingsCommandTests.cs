/*
 * Drives the sync and settings commands through PageCommandTests.CommandAsync. Commands that show
 * UI are checked by waiting for text on the host's screen rendering and tapping its buttons.
 * Screen opens the app's main page in a window once and plays the window's lifecycle, so pages and
 * dialogs can show; tests that read or tap the screen take Screen.Value first. NumberOf turns a
 * screen dump into the number of the button to tap. Tests that change a setting or open a page
 * undo it, by restoring the value or going back, so later tests find the app as before.
 */
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Repositories;
using Xunit;

namespace Interview.Tests;

/// <summary>
/// The sync and settings commands as the pages send them to the started app.
/// </summary>
public class SettingsCommandTests
{
    private static readonly InterviewApp App = InterviewApp.Current;
    /// <summary>
    /// Upper bound for each wait on screen text.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    /// <summary>The app's main page in a window of the host's screen, where its pages and dialogs show.</summary>
    private static readonly Lazy<AndroidHost.Host> Screen = new(() =>
    {
        App.Run(() =>
        {
            // The window is built and opened inside App.Run. The Created, Activated and Resumed
            // calls then follow in a window's usual start order.
            var window = (IWindow)App.Host.Screen.OpenWindow(new Nfield.Capi.Client.Maui.App.App(), MauiApp.CreateBuilder().Build().Services);
            window.Created();
            window.Activated();
            window.Resumed();
        });
        return App.Host;
    });

    /// <summary>
    /// The latest successful full sync of the signed-in interviewer; both sync tests judge their
    /// outcome against it.
    /// </summary>
    private static SyncHistory LastFullSync() =>
        App.Resolver.Resolve<ISyncHistoryRepository>().GetLastSuccessfulFullSync(CurrentUser.Current.InterviewerId);

    [Fact]
    public async Task SyncBringsTheServersDataAndRecordsTheSync()
    {
        // Edits the server's domain data before syncing. A new response code 204 is inserted in
        // front of 203 by replacing the exact text "\"Code\": 203,", so after the sync the local
        // repository must know 204 and its description.
        var domains = Path.Combine(App.ServerData, "domains.json");
        File.WriteAllText(domains, File.ReadAllText(domains).Replace("\"Code\": 203,", "\"Code\": 204, \"Description\": \"Moved away\", \"IsDefinite\": true, \"IsSelectable\": true, \"AllowAppointment\": false },\n      { \"Code\": 203,"));
        // Taken before the command, so the recorded sync time can be checked to be at or after it.
        var start = DateTime.UtcNow;
        var result = await PageCommandTests.CommandAsync("Sync", new { SyncType = "Full" }, "\"callbackId\": \"{id}\"");
        Assert.Equal("Ok", (string)result["data"]!["result"]!["Status"]!["StatusCode"]!);
        Assert.True(LastFullSync().LastSynchronization >= start);
        Assert.Equal("Moved away", App.Resolver.Resolve<IResponseCodesRepository>().GetSingleResponseCode(204)?.Description);
    }

    [Fact]
    public async Task IsAppUpgradedSinceLastSyncComparesTheVersionOfTheLastFullSync()
    {
        var answer = await PageCommandTests.CommandAsync("IsAppUpgradedSinceLastSync", new { }, "\"callbackId\": \"{id}\"");
        // The latest full sync was recorded with the app's current version, so no upgrade is
        // reported yet.
        Assert.False((bool)answer["data"]!["result"]!["Data"]!);

        // The history keeps whole seconds: this sync comes a second after the last one.
        await Task.Delay(1000);
        var older = LastFullSync();
        // One version lower and with a newer timestamp, the edited record stays the latest full
        // sync and now looks older than the installed app.
        older.AppVersion = App.Resolver.Resolve<IApplicationSettings>().VersionNumber - 1;
        older.LastSynchronization = DateTime.UtcNow;
        App.Resolver.Resolve<ISyncHistoryRepository>().StoreData(older);
        answer = await PageCommandTests.CommandAsync("IsAppUpgradedSinceLastSync", new { }, "\"callbackId\": \"{id}\"");
        Assert.True((bool)answer["data"]!["result"]!["Data"]!);
    }

    [Fact]
    public async Task EditSettingsOpensTheSettingsPage()
    {
        var host = Screen.Value;
        // The command's callback alone does not show the page. The settings page is recognised by
        // its Network heading, and going back returns to the main page for later screen tests.
        await PageCommandTests.CommandAsync("EditSettings", new { }, "\"callbackId\": \"{id}\"");
        await host.WaitFor("== Network ==", Wait);
        await host.Execute("back");
    }

    [Fact]
    public async Task CheckConfigurationWithAServerAddressReportsItsEndAtOnce()
    {
        // With a server address set, the command finishes without any UI, so awaiting its callback
        // is the whole test.
        await PageCommandTests.CommandAsync("CheckConfiguration", new { }, "\"callbackId\": \"{id}\"");
    }

    [Fact]
    public async Task CheckConfigurationWithoutAServerAddressLeadsToTheSettings()
    {
        var host = Screen.Value;
        var settings = App.Resolver.Resolve<ISettingsManager>();
        // The current address is kept and restored in finally, so other tests keep a server
        // address even if this one fails.
        var url = settings.GetSetting(SettingKey.ApiUrl);
        settings.SetSetting(SettingKey.ApiUrl, string.Empty);
        try
        {
            // Posted directly under the callback id "check" without polling; the outcome is read
            // from the screen instead.
            await App.Web.PostAsync("/ExecuteCommand/CheckConfiguration/check", new StringContent("{}"));
            var screen = await host.WaitFor("No server address is set.", Wait);
            // Tapping the dialog's OK leads to the settings page.
            await host.Execute("tap " + NumberOf(screen, "OK"));
            await host.WaitFor("== Network ==", Wait);
            await host.Execute("back");
        }
        finally
        {
            settings.SetSetting(SettingKey.ApiUrl, url);
        }
    }

    [Fact]
    public async Task PromptSyncDialogOffersTheSyncsOfTheCurrentPagesSurvey()
    {
        var host = Screen.Value;
        // The sync prompt depends on the current page's survey, so the page parameters must be set
        // before the prompt command.
        await PageCommandTests.CommandAsync("SetCurrentPageParameters", new { Parameters = new { SurveyId = InterviewApp.SurveyId } }, "\"callbackId\": \"{id}\"");
        await PageCommandTests.CommandAsync("PromptSyncDialog", new { }, "\"callbackId\": \"{id}\"");
        var screen = await host.WaitFor("How do you want to sync this survey?", Wait);
        Assert.Contains("Partial sync", screen);
        Assert.Contains("Survey sync", screen);
        // Cancel closes the dialog without starting a sync.
        await host.Execute("tap " + NumberOf(screen, "Cancel"));
    }

    /// <summary>The number the host's screen gives the button with the text.</summary>
    private static string NumberOf(string screen, string text) =>
        screen.Split('\n').Select(line => System.Text.RegularExpressions.Regex.Match(line, @"^\[(\d+)\] button """ + text + "\"")).First(m => m.Success).Groups[1].Value;
}
