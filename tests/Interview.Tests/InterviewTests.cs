using System.Text.RegularExpressions;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Repositories;
using Xunit;
using Xunit.Abstractions;

namespace Interview.Tests;

public class InterviewTests
{
    private readonly ITestOutputHelper _out;
    public InterviewTests(ITestOutputHelper o) { _out = o; }

    private static readonly InterviewApp App = InterviewApp.Current;

    /// <summary>
    /// As the address list starts an interview at an address of the (address) sample survey:
    /// prepares it, then the WebView opens the start URL and follows its redirect to the page.
    /// </summary>
    internal static async Task<(string url, string html)> StartAsync(string addressId, string operation = "Start", string samplingPointId = "SP01")
    {
        var user = App.Resolver.Resolve<ICurrentUser>();
        // "Resume" sets IsInterviewingResuming. Any other operation prepares a fresh start.
        Assert.True(await App.Resolver.Resolve<IPrepareInterviewingFunction>().ExecuteAsync(new StartInterviewCommandParameter
        {
            HasWorkPackage = true, IsInterviewingResuming = operation == "Resume", SurveyId = InterviewApp.SurveyId,
            AddressId = addressId, SamplingPointId = samplingPointId, QuotaLevels = "RootLevelId"
        }, user.InterviewerId));
        // The start address answers with a redirect, and the page's own URL is taken from its
        // Location.
        var start = await App.Web.GetAsync($"/Interview/{InterviewApp.SurveyId}/{user.InterviewerId}/{user.DomainId}/{operation}");
        var url = start.Headers.Location!.ToString();
        return (url, await App.Web.GetStringAsync(url));
    }

    /// <summary>As the page's form posts: its hidden fields, the answers and the button.</summary>
    private static async Task<string> PostAsync(string url, string html, string button, params (string name, string value)[] answers)
    {
        // Matches only hidden inputs written with type, name and value in this order and in double
        // quotes. Names must be word characters, and values are sent exactly as they appear in the
        // HTML.
        var fields = Regex.Matches(html, "<input type=\"hidden\" name=\"(\\w+)\" value=\"([^\"]*)\"")
            .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value))
            .Concat(answers.Select(a => new KeyValuePair<string, string>(a.name, a.value)))
            .Append(new KeyValuePair<string, string>("button-" + button, button));
        var response = await App.Web.PostAsync(url, new FormUrlEncodedContent(fields));
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// As the WebView hands the end page's address to the native end-of-interview page, which
    /// runs the end-of-interview function with the reason the page gives.
    /// </summary>
    internal static EndInterviewParameter End(string html)
    {
        // The end page sends the WebView on by script. If the script is absent, the match is empty
        // and the Contains check fails.
        var end = Regex.Match(html, "window.location = '([^']*)'").Groups[1].Value;
        Assert.Contains(ScreensUrls.EndInterview, end);
        var query = System.Web.HttpUtility.ParseQueryString(new Uri(end).Query);
        return App.Resolver.Resolve<IEndInterviewFunction>().Execute(new EndInterviewParameter
        {
            InterviewId = query["InterviewId"], SurveyId = query["SurveyId"], SamplingPointId = query["SamplingPointId"],
            AddressId = query["AddressId"], EndReason = int.Parse(query["EndReason"]!), IsSuspended = bool.Parse(query["IsSuspended"]!)
        });
    }

    [Fact]
    public async Task AnInterviewRunsFromStartToEndAndItsResultIsStored()
    {
        // Each test uses its own address. A0101 is the only SP01 interview that completes, which
        // keeps the quota count at 1.
        var (url, html) = await StartAsync("A0101");
        Assert.Contains("Do you own a tablet?", html);
        html = await PostAsync(url, html, "Next", ("answer-q1", "q1-1"));
        Assert.Contains("Which brands do you know?", html);
        // Each ticked box is its own field.
        html = await PostAsync(url, html, "Next", ("answer-q2-1", "q2-1"), ("answer-q2-3", "q2-3"));
        Assert.Contains("What do you use your tablet for?", html);
        html = await PostAsync(url, html, "Next", ("answer-q3", "Reading the news"));
        Assert.Contains("How old are you?", html);
        html = await PostAsync(url, html, "Next", ("answer-q4", "42"));
        var end = End(html);

        // The end reason the page gives must also be the one stored with the result.
        Assert.Equal(18, end.EndReason);
        var result = App.Resolver.Resolve<IInterviewResultsRepository>().FindResultByInterviewId(end.InterviewId);
        Assert.Equal(18, result.Reason);
        Assert.Equal("A0101", result.AddressId);
        Assert.Contains("42", result.ClosedAnswerData);
        Assert.Contains("Reading the news", result.OpenEndedAnswerData);
        Assert.NotEmpty(result.ClosedAnswerDataSignature);
        Assert.Equal(1, App.Resolver.Resolve<ISamplingPointsRepository>().FindSamplingPoint(InterviewApp.SurveyId, "SP01").Quota.SuccessfulCount);

        // The sync uploads the result, and the server writes it under
        // Uploads/InterviewResults/<survey id>.
        App.Sync(false);
        Assert.Contains(Directory.GetFiles(Path.Combine(App.ServerData, "Uploads", "InterviewResults", InterviewApp.SurveyId)),
            file => File.ReadAllText(file).Contains(end.InterviewId));
    }

    [Fact]
    public async Task APausedInterviewResumesOnTheSamePage()
    {
        var (url, html) = await StartAsync("A0102");
        html = await PostAsync(url, html, "Next", ("answer-q1", "q1-1"));
        html = await PostAsync(url, html, "Next", ("answer-q2-2", "q2-2"));
        Assert.Contains("What do you use your tablet for?", html);

        // A pause ends the interview as suspended.
        var end = End(await App.Web.GetStringAsync(url + "/pause"));
        Assert.True(end.IsSuspended);

        (_, html) = await StartAsync("A0102", "Resume");
        Assert.Contains("What do you use your tablet for?", html);
        // The resumed interview answers on the first start's URL. Going back must show the earlier
        // answer restored.
        html = await PostAsync(url, html, "Back");
        Assert.Contains("value=\"q2-2\" checked=checked", html);
    }

    [Fact]
    public async Task AnEmptyRequiredAnswerKeepsThePageWithTheEnginesError()
    {
        var (url, html) = await StartAsync("A0103");

        // Only the hidden fields and the button are posted, with no answer.
        html = await PostAsync(url, html, "Next");

        Assert.Contains("Do you own a tablet?", html);
        Assert.Contains("<p class=\"error\">An answer is required</p>", html);
    }
}
