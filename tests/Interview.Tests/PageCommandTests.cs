/*
 * Runs page commands end to end over the app's HTTP surface. CommandAsync posts a command under a
 * fresh numeric callback id and polls the callback endpoint until a plugin message holding an
 * expected marker appears. Most tests here and in the other command test classes build on it.
 * Starting a test interview sends StartInterview, follows the navigation message's location, then
 * loads the page named by that response's Location header. The tests cover the survey list,
 * discarding an ongoing interview, a localized asset, the end reasons of stop and discard, and
 * appointments.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Utilities;
using Xunit;

namespace Interview.Tests;

/// <summary>
/// The jobs the app's pages run through /ExecuteCommand/{name}/{callbackId}, reading what the
/// plugins send back by polling /CommandCallback as the page's script does.
/// </summary>
public class PageCommandTests
{
    private static readonly InterviewApp App = InterviewApp.Current;
    /// <summary>
    /// Shared by every caller in the process so that no two commands wait on the same callback id.
    /// </summary>
    private static int _callbackId;

    /// <summary>Runs the command, then polls until a plugin message holding the text ("{id}" in it standing for the command's callback id) comes back.</summary>
    internal static async Task<JObject> CommandAsync(string name, object parameters, string expected)
    {
        // The increment is atomic, so ids stay distinct even when test classes run in parallel;
        // the first command gets 1.
        var id = Interlocked.Increment(ref _callbackId);
        // Example: with id 7, "\"callbackId\": \"{id}\"" becomes "\"callbackId\": \"7\"", which
        // matches only this command's reply.
        expected = expected.Replace("{id}", id.ToString());
        // The anonymous parameter object is serialized with JObject.FromObject to form the JSON
        // body. The post's own response is ignored, because the outcome arrives through the
        // callbacks.
        await App.Web.PostAsync($"/ExecuteCommand/{name}/{id}", new StringContent(JObject.FromObject(parameters).ToString()));
        // At most 100 polls. With 100 ms waits on empty polls, that bounds the wait to about ten
        // seconds plus request time before the test fails.
        for (var poll = 0; poll < 100; poll++)
        {
            var response = await App.Web.GetAsync($"/CommandCallback/{id}");
            // A status other than OK counts as no messages yet. Each array element is itself a
            // JSON string and is parsed again below.
            var messages = response.StatusCode == System.Net.HttpStatusCode.OK ? JArray.Parse(await response.Content.ReadAsStringAsync()) : new JArray();
            // This is a plain substring test on the re-serialized message. JObject.ToString
            // indents and puts a space after each colon, so markers must be written as
            // "\"callbackId\": \"{id}\"".
            var found = messages.Select(m => JObject.Parse((string)m!)).FirstOrDefault(m => m.ToString().Contains(expected));
            if (found != null)
            {
                return found;
            }
            // If a batch came but nothing matched, the next poll runs at once, since more may
            // already be queued; the test sleeps 100 ms only after an empty batch.
            await Task.Delay(messages.Count == 0 ? 100 : 0);
        }
        // Fails the test, naming the command and the marker it waited for.
        throw new Xunit.Sdk.XunitException($"{name}: no message with {expected}");
    }

    /// <summary>As the survey list page starts a test interview: the navigation plugin sends the start address.</summary>
    private static async Task<(string url, string html)> StartTestInterviewAsync()
    {
        // The start is reported as a navigation, so the test waits for the NavigationPlugin
        // message rather than the callback id; its data.location is the address to load.
        var navigation = await CommandAsync("StartInterview", new { SurveyId = InterviewApp.SurveyId, IsTest = true, HasWorkPackage = true, QuotaLevels = "RootLevelId" }, "NavigationPlugin");
        var start = await App.Web.GetAsync((string)navigation["data"]!["location"]);
        // The interview page URL comes from the Location header of the start response. Later tests
        // split its last segment to get the interview id.
        var url = start.Headers.Location!.ToString();
        return (url, await App.Web.GetStringAsync(url));
    }

    [Fact]
    public async Task TheSurveyListListsTheAddressSurveyAndStartsATestInterview()
    {
        var list = await CommandAsync("GetSurveyList", new { }, "\"callbackId\": \"{id}\"");
        var survey = list["data"]!["result"]!["Data"]![0]!;
        Assert.Equal("EuroBarometerAdvanced", (string)survey["SurveyType"]!);
        // Only the total of 20 is fixed; any to-do count is accepted.
        Assert.Matches("^\\d+ to do of 20$", (string)survey["WorkPackageStatus"]!);

        var (_, html) = await StartTestInterviewAsync();
        Assert.Contains("Do you own a tablet?", html);
    }

    [Fact]
    public async Task AnOngoingInterviewIsOfferedByTheSurveyListAndDiscarded()
    {
        var (url, html) = await StartTestInterviewAsync();
        // Every hidden input's name and value are captured and sent back with an answer to q1 and
        // the Next button. The post then looks like a page submit, and the interview moves on and
        // stays ongoing.
        var fields = Regex.Matches(html, "<input type=\"hidden\" name=\"(\\w+)\" value=\"([^\"]*)\"")
            .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value))
            .Append(new("answer-q1", "q1-1")).Append(new("button-Next", "Next"));
        await App.Web.PostAsync(url, new FormUrlEncodedContent(fields));

        // While an interview is ongoing, the survey list command answers with a
        // ResumeOngoingInterview message, so that marker is awaited instead of the callback id.
        var dialog = await CommandAsync("GetSurveyList", new { }, "ResumeOngoingInterview");
        Assert.True((bool)dialog["data"]!["IsTest"]!);
        await CommandAsync("DiscardOngoingInterview", new { SurveyId = InterviewApp.SurveyId, InterviewId = url.Split('/').Last() }, "\"callbackId\": \"{id}\"");

        // After the discard, no temporary interview data may remain on the device.
        Assert.False(App.Resolver.Resolve<IInterviewWriter>().IsTempCapiInterviewDataPresent());
    }

    [Fact]
    public async Task ALocalizedJsonAssetWithTheDoubledEnglishTagIsServedFromTheBundledFile()
    {
        // The file name carries a doubled English tag; the response must be OK and equal to the
        // bundled translations.json.
        var localized = await App.Web.GetAsync("/Translations/translations-en-en.json");

        Assert.Equal(System.Net.HttpStatusCode.OK, localized.StatusCode);
        Assert.Equal(await App.Web.GetStringAsync("/Translations/translations.json"), await localized.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Each operation is paired with the end reason expected in the end response's query string.
    /// The trailing &amp; in the assertion keeps 28 from also matching, say, 280.
    /// </summary>
    [Theory]
    [InlineData("stop", 104)]
    [InlineData("discard", 28)]
    public async Task StopAndDiscardEndTheInterviewWithTheirReason(string operation, int endReason)
    {
        var (url, _) = await StartTestInterviewAsync();

        var end = await App.Web.GetStringAsync(url + "/" + operation);

        Assert.Contains($"EndReason={endReason}&", end);
        // Both stop and discard must end the interview without suspending it.
        Assert.Contains("IsSuspended=False", end);
    }

    [Fact]
    public async Task AnInterviewStartedAtAnAppointmentTakesItOffTheSchedule()
    {
        // Pausing leaves the address resumable, and the appointment is then made for that same
        // address.
        var paused = await InterviewTests.StartAsync("A0201", "Start", "SP02");
        await App.Web.GetStringAsync(paused.url + "/pause");
        Assert.True(App.Resolver.Resolve<ICreateAppointmentFunction>().Execute(new AppointmentItem
        {
            SurveyId = InterviewApp.SurveyId, SamplingPointId = "SP02", AddressId = "A0201",
            AppointmentDate = DateTime.Now.AddHours(1), AppointmentEndDate = DateTime.Now.AddHours(2)
        }));
        // Precondition: the appointment is on the schedule before the resume.
        Assert.Contains(App.Resolver.Resolve<IGetAppointmentsFunction>().Execute(), a => a.AddressId == "A0201");

        var (_, html) = await InterviewTests.StartAsync("A0201", "Resume", "SP02");

        Assert.Contains("Do you own a tablet?", html);
        // Resuming at the address must have taken its appointment off the schedule.
        Assert.DoesNotContain(App.Resolver.Resolve<IGetAppointmentsFunction>().Execute(), a => a.AddressId == "A0201");
    }
}
