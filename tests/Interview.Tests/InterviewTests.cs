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

    [Fact]
    public async Task Scratch()
    {
        var app = InterviewApp.Current;
        var user = app.Resolver.Resolve<ICurrentUser>();
        Assert.True(await app.Resolver.Resolve<IPrepareInterviewingFunction>().ExecuteAsync(new StartInterviewCommandParameter
        {
            SurveyId = InterviewApp.SurveyId, IsTest = false, IsInterviewingResuming = false
        }, user.InterviewerId));
        var r = await app.Web.GetAsync($"/Interview/SampleSurvey/{user.InterviewerId}/{user.DomainId}/Start");
        _out.WriteLine(r.StatusCode + " " + r.Headers.Location + "\n" + await r.Content.ReadAsStringAsync());
        r = await app.Web.GetAsync(r.Headers.Location);
        _out.WriteLine(r.StatusCode + " " + r.Headers.Location + "\n" + await r.Content.ReadAsStringAsync());
    }
}
