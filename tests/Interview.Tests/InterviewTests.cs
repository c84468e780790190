using Xunit;
using Xunit.Abstractions;

namespace Interview.Tests;

public class InterviewTests
{
    private readonly ITestOutputHelper _out;
    public InterviewTests(ITestOutputHelper o) { _out = o; }

    [Fact]
    public async Task Scratch()
    {
        var app = InterviewApp.Current;
        var r = await app.Web.GetAsync("/Interview/SampleSurvey/x/y/Start");
        _out.WriteLine(r.StatusCode + " " + r.Headers.Location + "\n" + await r.Content.ReadAsStringAsync());
    }
}
