using System.Text;
using Android.App;
using Interview.Tests;
using Nfield.Capi.Client;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;
using Xunit;

namespace Media.Tests;

/// <summary>
/// Each job as the interview page asks for it: a POST to /ExecuteCommand/{name}/{callbackId} with
/// the command's parameters as JSON, its answer read from /CommandCallback/{id}. The app's main
/// activity runs on the Android stand-in, whose camera writes a blank picture and whose
/// recorders write empty files.
/// </summary>
public class MediaTests
{
    private static readonly Lazy<Activity> MainActivity = new(() =>
    {
        Activity activity = null;
        InterviewApp.Current.Run(() => activity = ActivityDriver.Launch(typeof(MauiMainActivity), null));
        return activity;
    });

    private static InterviewApp App
    {
        get
        {
            _ = MainActivity.Value;
            return InterviewApp.Current;
        }
    }

    private static async Task<string> Command(string name, string json)
    {
        var response = await App.Web.PostAsync("/ExecuteCommand/" + name + "/1", new StringContent(json, Encoding.UTF8, "application/json"));
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>All callbacks queued for the page, read as its polling reads them.</summary>
    private static async Task<string> Callbacks()
    {
        var all = new StringBuilder();
        for (var response = await App.Web.GetAsync("/CommandCallback/1"); response.StatusCode == System.Net.HttpStatusCode.OK; response = await App.Web.GetAsync("/CommandCallback/1"))
        {
            all.AppendLine(await response.Content.ReadAsStringAsync());
        }
        return all.ToString();
    }

    [Fact]
    public async Task CapturePhoto_StoresThePictureEncryptedAndTellsThePage()
    {
        await Callbacks();
        var result = await Command("CapturePhoto", "{\"SurveyId\":\"SampleSurvey\",\"InterviewId\":\"7\",\"QuestionId\":\"Q1\",\"PhotoQuality\":0}");
        var callbacks = await Callbacks();

        Assert.Contains("mediaCaptured('7_Q1.jpg')", callbacks);
        var path = App.Resolver.Resolve<IPathProvider>().GetPathForCapturedMediaFile("SampleSurvey", "7", "Q1", "jpg");
        Assert.True(File.Exists(path + ".hmac512"), result + callbacks);
        var stored = File.ReadAllBytes(path);
        Assert.NotEqual(0xFF, stored[0]);
    }
}
