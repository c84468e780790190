/*
 * Sends the UpdateAddress and ValidateLocation page commands through PageCommandTests.CommandAsync
 * and checks their replies. It then reads the repositories directly, so each test proves that the
 * change reached storage and not only that the callback said Ok. The location test first runs an
 * interview to its stop so that a stored result with paradata and a signature exists to compare
 * against.
 */
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.Repositories;
using Xunit;

namespace Interview.Tests;

/// <summary>The address and location commands the pages send through /ExecuteCommand.</summary>
public class AddressLocationCommandTests
{
    private static readonly InterviewApp App = InterviewApp.Current;

    [Fact]
    public async Task UpdateAddressStoresTheNewDetails()
    {
        var done = await PageCommandTests.CommandAsync("UpdateAddress",
            new { SurveyId = InterviewApp.SurveyId, SamplingPointId = "SP02", AddressId = "A0202", Details = "Mill Lane 11, back door" }, "\"callbackId\": \"{id}\"");

        Assert.Equal("Ok", (string)done["data"]!["result"]!["Status"]!["StatusCode"]!);
        // The address is read back by address, sampling point and survey, the same three keys the
        // command was given.
        Assert.Equal("Mill Lane 11, back door", App.Resolver.Resolve<IAddressesRepository>().GetAddress("A0202", "SP02", InterviewApp.SurveyId).Details);
    }

    [Fact]
    public async Task ValidateLocationStoresTheLocationsAndSignsTheResult()
    {
        // The interview is started and at once stopped, which leaves a stored result for
        // ValidateLocation to update. End reads the survey and interview ids from the stop
        // response.
        var (url, _) = await InterviewTests.StartAsync("A0202", "Start", "SP02");
        var end = InterviewTests.End(await App.Web.GetStringAsync(url + "/stop"));
        var results = App.Resolver.Resolve<IInterviewResultsRepository>();
        // The signature from before the command is the baseline; rewriting the paradata must give
        // a different one.
        var signature = results.FindResultByInterviewId(end.InterviewId).ParaDataSignature;

        var done = await PageCommandTests.CommandAsync("ValidateLocation", new
        {
            end.SurveyId, end.InterviewId,
            BestLocation = new { Latitude = 52.1, Longitude = 4.3, Accuracy = 8 },
            LastLocation = new { Latitude = 52.2, Longitude = 4.4, Accuracy = 30 }
        }, "\"callbackId\": \"{id}\"");

        Assert.Equal("Ok", (string)done["data"]!["result"]!["Status"]!["StatusCode"]!);
        var result = results.FindResultByInterviewId(end.InterviewId);
        var paraData = JObject.Parse(result.ParaData);
        // The best location goes to LocationInfo and the last one to LastLocationInfo. The two
        // latitudes differ so that a swap would fail.
        Assert.Equal(52.1, (double)paraData["LocationInfo"]!["Latitude"]!);
        Assert.Equal(52.2, (double)paraData["LastLocationInfo"]!["Latitude"]!);
        Assert.NotEqual(signature, result.ParaDataSignature);
    }
}
