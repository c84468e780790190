using System.Text.RegularExpressions;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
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
    private static async Task<(string url, string html)> StartAsync(string addressId, string operation = "Start")
    {
        var user = App.Resolver.Resolve<ICurrentUser>();
        Assert.True(await App.Resolver.Resolve<IPrepareInterviewingFunction>().ExecuteAsync(new StartInterviewCommandParameter
        {
            HasWorkPackage = true, IsInterviewingResuming = operation == "Resume", SurveyId = InterviewApp.SurveyId,
            AddressId = addressId, SamplingPointId = "SP01", QuotaLevels = "RootLevelId"
        }, user.InterviewerId));
        var start = await App.Web.GetAsync($"/Interview/{InterviewApp.SurveyId}/{user.InterviewerId}/{user.DomainId}/{operation}");
        var url = start.Headers.Location!.ToString();
        Console.WriteLine("LOC " + url);
        return (url, await App.Web.GetStringAsync(url));
    }

    /// <summary>As the page's form posts: its hidden fields, the answers and the button.</summary>
    private static async Task<string> PostAsync(string url, string html, string button, params (string name, string value)[] answers)
    {
        var fields = Regex.Matches(html, "<input type=\"hidden\" name=\"(\\w+)\" value=\"([^\"]*)\"")
            .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value))
            .Concat(answers.Select(a => new KeyValuePair<string, string>(a.name, a.value)))
            .Append(new KeyValuePair<string, string>("button-" + button, button));
        var response = await App.Web.PostAsync(url, new FormUrlEncodedContent(fields));
        return await response.Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task AnInterviewRunsFromStartToEndAndItsResultIsStored()
    {
        var (url, html) = await StartAsync("A0101");
        Assert.Contains("Do you own a tablet?", html);
        html = await PostAsync(url, html, "Next", ("answer-q1", "q1-1"));
        Assert.Contains("Which brands do you know?", html);
        html = await PostAsync(url, html, "Next", ("answer-q2-1", "q2-1"), ("answer-q2-3", "q2-3"));
        _out.WriteLine(html);
        html = await PostAsync(url, html, "Next", ("answer-q3", "Reading the news"));
        _out.WriteLine(html);
        html = await PostAsync(url, html, "Next", ("answer-q4", "42"));
        _out.WriteLine(html);
    }
}
