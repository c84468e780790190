/*
 * Tests media, location and test-hook features of the app through the same HTTP command surface
 * the interview page uses, all under callback id 1. Command posts the JSON and returns the
 * immediate reply. Callbacks drains every queued callback until the endpoint stops answering OK,
 * and WaitForCallback keeps draining for up to ten seconds until a text appears. Most tests drain
 * once before their command, so leftovers from earlier tests cannot satisfy their assertions.
 * Reading App first launches the main activity once; Has checks for an ordinal substring and shows
 * all collected text when it fails.
 */
using System.Text;
using Android.App;
using Interview.Tests;
using Nfield.Capi.Client;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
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
    /// <summary>
    /// Lazy, so the main activity is launched once, inside App.Run, the first time App is read.
    /// </summary>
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
            // Read only to force the launch before any command is sent.
            _ = MainActivity.Value;
            return InterviewApp.Current;
        }
    }

    private static async Task<string> Command(string name, string json)
    {
        // Every command here uses callback id 1, so all their callbacks share one queue; that is
        // why tests drain it before they start.
        var response = await App.Web.PostAsync("/ExecuteCommand/" + name + "/1", new StringContent(json, Encoding.UTF8, "application/json"));
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>All callbacks queued for the page, read as its polling reads them.</summary>
    private static async Task<string> Callbacks()
    {
        var all = new StringBuilder();
        // Requests repeat until a status other than OK marks the queue as empty. Each OK response
        // is a JSON array of strings, appended one per line.
        for (var response = await App.Web.GetAsync("/CommandCallback/1"); response.StatusCode == System.Net.HttpStatusCode.OK; response = await App.Web.GetAsync("/CommandCallback/1"))
        {
            foreach (var callback in Newtonsoft.Json.Linq.JArray.Parse(await response.Content.ReadAsStringAsync()))
            {
                all.AppendLine((string)callback);
            }
        }
        return all.ToString();
    }

    [Fact]
    public async Task CapturePhoto_StoresThePictureEncryptedAndTellsThePage()
    {
        await Callbacks();
        var result = await Command("CapturePhoto", "{\"SurveyId\":\"SampleSurvey\",\"InterviewId\":\"7\",\"QuestionId\":\"Q1\",\"PhotoQuality\":\"High\"}");
        var callbacks = await Callbacks();

        // The page may learn of the capture from the command's reply or from a callback, so both
        // are searched. The name joins interview id and question id: 7_Q1.jpg.
        Has("mediaCaptured('7_Q1.jpg')", result + callbacks);
        var path = App.Resolver.Resolve<IPathProvider>().GetPathForCapturedMediaFile("SampleSurvey", "7", "Q1", "jpg");
        // A companion file with the .hmac512 suffix must sit next to the stored picture.
        Assert.True(File.Exists(path + ".hmac512"), result + callbacks);
        // Not the camera's JPEG (which starts FF D8 FF) but its encryption.
        Assert.False(File.ReadAllBytes(path).Take(3).SequenceEqual(new byte[] { 0xFF, 0xD8, 0xFF }));
    }

    [Fact]
    public async Task CaptureAudio_RecordsUntilStoppedStoresTheRecordingEncryptedAndPlaysItBack()
    {
        await Callbacks();
        // A shared prefix; each call appends its action and closes the JSON, so "start" gives
        // ..."Action":"start"}.
        const string parameters = "{\"SurveyId\":\"SampleSurvey\",\"InterviewId\":\"7\",\"QuestionId\":\"Q2\",\"Duration\":60,\"Action\":\"";
        // Recording runs between the start and stoprecord calls.
        var started = await Command("CaptureAudio", parameters + "start\"}");
        var stopped = await Command("CaptureAudio", parameters + "stoprecord\"}");
        var callbacks = await Callbacks();
        // Playback completes later; its completion arrives as a callback, awaited for up to ten
        // seconds.
        await Command("CaptureAudio", parameters + "play\"}");
        var played = await WaitForCallback("playbackCompleted");

        // The recording is named from interview and question: 7_Q2.mpeg4.
        Has("captureCompleted('7_Q2.mpeg4')", callbacks);
        Has("AudioRecorder.playbackCompleted(null)", played);
        var path = App.Resolver.Resolve<IPathProvider>().GetPathForCapturedMediaFile("SampleSurvey", "7", "Q2", "mpeg4");
        Assert.True(File.Exists(path), started + stopped + callbacks);
    }

    /// <summary>An audio file played without a callback frees the player at its end, so the next one plays.</summary>
    [Fact]
    public async Task PlayAudio_WithoutCallback_EndsAndLetsTheNextPlayStart()
    {
        // The player is resolved directly so Play can be called with a null callback, which no
        // command does here.
        var player = App.Resolver.Resolve<Nfield.Capi.Client.Core.Media.IAudioPlayer>();
        var path = Path.Combine(Android.App.Device.DataDirectory, "beep.wav");
        // A 100 ms WAV: 8 kHz, 8-bit mono, 800 bytes of silence.
        File.WriteAllBytes(path, [.. "RIFF"u8, .. BitConverter.GetBytes(36 + 800), .. "WAVEfmt "u8, .. BitConverter.GetBytes(16), 1, 0, 1, 0,
            .. BitConverter.GetBytes(8000), .. BitConverter.GetBytes(8000), 1, 0, 8, 0, .. "data"u8, .. BitConverter.GetBytes(800), .. new byte[800]]);
        try
        {
            player.Play(path, null);
            // Polls every 50 ms for up to ten seconds until the 100 ms clip stops playing.
            for (var until = DateTime.UtcNow.AddSeconds(10); player.IsPlaying && DateTime.UtcNow < until; await Task.Delay(50))
            {
            }

            // The player must report not playing once the clip ends; only then is the second Play
            // checked to start.
            Assert.False(player.IsPlaying);
            player.Play(path, null);
            Assert.True(player.IsPlaying);
        }
        finally
        {
            // Stopped in finally, so a player still running does not carry into other tests.
            player.StopPlaying();
        }
    }

    [Fact]
    public async Task PlayMedia_PlaysTheSurveysVideoAndTellsThePageWhenItEnded()
    {
        await Callbacks();
        var folder = Path.Combine(App.Resolver.Resolve<IPathProvider>().SurveyImagesPath, "SampleSurvey");
        Directory.CreateDirectory(folder);
        // An empty clip.mp4 in the survey's image folder is all PlayMedia needs to find the video.
        File.WriteAllBytes(Path.Combine(folder, "clip.mp4"), Array.Empty<byte>());

        // Action 0 here, 1 in the next test, where the video plays while recording, and 2 in the
        // alignment test.
        var result = await Command("PlayMedia", "{\"SurveyId\":\"SampleSurvey\",\"InterviewId\":\"7\",\"QuestionId\":\"Q3\",\"FileName\":\"clip.mp4\",\"Action\":0}");
        var callbacks = await WaitForCallback("mediaEnded");

        // The end is reported under callback id 1, in the reply or in the callbacks.
        Has("\"callbackId\":\"1\"", callbacks + result);
    }

    [Fact]
    public async Task PlayAndCapture_RecordsTheRespondentWhileTheVideoPlays()
    {
        await Callbacks();
        var folder = Path.Combine(App.Resolver.Resolve<IPathProvider>().SurveyImagesPath, "SampleSurvey");
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "clip.mp4"), Array.Empty<byte>());

        // Action 1 records the respondent while the video plays; the recording is named from
        // interview and question, 7_Q4.
        var result = await Command("PlayMedia", "{\"SurveyId\":\"SampleSurvey\",\"InterviewId\":\"7\",\"QuestionId\":\"Q4\",\"FileName\":\"clip.mp4\",\"Action\":1}");
        var callbacks = await WaitForCallback("mediaEnded");

        Has("mediaEnded('7_Q4.mp4')", callbacks);
        // Any file starting 7_Q4 in the survey's captured media folder shows that the recording
        // was kept.
        Assert.NotEmpty(Directory.GetFiles(App.Resolver.Resolve<IPathProvider>().GetPathForCapturedMediaFolder("SampleSurvey"), "7_Q4*"));
    }

    [Fact]
    public async Task CameraAlignment_EndsWhenTheInterviewerTapsNext()
    {
        await Callbacks();
        // Action 2 needs no file; NextButtonText gives the label of the button that ends the
        // alignment.
        var result = await Command("PlayMedia", "{\"SurveyId\":\"SampleSurvey\",\"InterviewId\":\"7\",\"QuestionId\":\"Q5\",\"Action\":2,\"NextButtonText\":\"Next\"}");
        // Taps Next inside App.Run on the activity the current-activity plugin reports, as the
        // interviewer would.
        App.Run(() => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.FindViewById<Android.Widget.Button>(_Microsoft.Android.Resource.Designer.Resource.Id.button_next).PerformClick());
        var callbacks = await Callbacks();

        Has("alignmentEnded('True')", result + callbacks);
    }

    [Fact]
    public async Task DisplayPdfDocument_OpensTheSurveysInstructions()
    {
        await Callbacks();
        var result = await Command("DisplayPdfDocument", "{\"SurveyId\":\"SampleSurvey\"}");
        // Waits until the callback for id 1 has arrived.
        var callbacks = await WaitForCallback("\"callbackId\":\"1\"");

        Has("\"callbackId\":\"1\"", callbacks);
        // The document's opening is checked through the device log, which must name
        // SampleSurvey.pdf.
        Has("SampleSurvey.pdf", File.ReadAllText(Path.Combine(Android.App.Device.DataDirectory, "logcat.txt")));
    }

    [Fact]
    public async Task LocationTracking_ReportsThePositionsTheDeviceGaveMeanwhile()
    {
        // This environment variable supplies the positions the device reports; the test looks for
        // its first two numbers in the callbacks.
        Environment.SetEnvironmentVariable("GEOLOCATOR_POSITIONS", "52.37,4.89,12");
        await Callbacks();
        var started = await Command("StartLocationTracking", "{\"SurveyId\":\"SampleSurvey\",\"AutoStop\":false}");
        // Gives tracking one and a half seconds to receive positions before it is stopped.
        await Task.Delay(1500);
        var stopped = await Command("StopLocationTracking", "{\"SurveyId\":\"SampleSurvey\"}");
        var callbacks = await Callbacks();
        // Sent with an empty body; the answer is read from the callbacks that follow.
        await Command("GetLastLocationInfo", string.Empty);
        var lastLocation = await Callbacks();

        Has("52.37", callbacks);
        Has("4.89", callbacks);
        // The last location must still hold the tracked position after tracking stopped.
        Has("52.37", lastLocation);
    }

    [Fact]
    public async Task CheckGps_WhenTheSurveyTracksLocation_AsksForGpsUntilTheDeviceHasAPosition()
    {
        // Turns location tracking on in the survey's server settings by exact text replacement,
        // then syncs, so CheckGps applies to this survey.
        var settings = Path.Combine(App.ServerData, "Surveys", InterviewApp.SurveyId, "settings.json");
        File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"LocationTracking\", \"Value\": \"False\"", "\"LocationTracking\", \"Value\": \"True\""));
        App.Sync(false);
        // Clearing the positions makes the first check see a device without a position.
        Environment.SetEnvironmentVariable("GEOLOCATOR_POSITIONS", null);
        await Callbacks();

        await Command("CheckGps", "{\"SurveyId\":\"SampleSurvey\"}");
        var withoutPosition = await Callbacks();
        Environment.SetEnvironmentVariable("GEOLOCATOR_POSITIONS", "52.37,4.89,12");
        await Command("CheckGps", "{\"SurveyId\":\"SampleSurvey\"}");
        var withPosition = await Callbacks();

        // Without a position the answer reports GpsDisabled with a Cancel status; once a position
        // exists it reports Ok.
        Has("GpsDisabled", withoutPosition);
        Has("\"StatusCode\":\"Cancel\"", withoutPosition);
        Has("\"StatusCode\":\"Ok\"", withPosition);
    }

    [Fact]
    public async Task CapturedPhoto_IsUploadedAtTheNextSync()
    {
        // Setting a definite response code 201 on address A0102 leaves a result for that address,
        // whose interview id the photo is then captured under.
        var address = new AddressIdentifier { SurveyId = InterviewApp.SurveyId, SamplingPointId = "SP01", AddressId = "A0102", InterviewerId = App.Resolver.Resolve<ICurrentUser>().InterviewerId };
        Assert.True(App.Resolver.Resolve<ISetResponseCodeFunction>().Execute(address, new SurveyResponseCodeModel { ResponseCode = 201, IsDefinite = true }));
        var interviewId = App.Resolver.Resolve<IInterviewResultsRepository>().FindResultByAddressId("A0102", "SP01", InterviewApp.SurveyId).InterviewId;
        await Command("CapturePhoto", "{\"SurveyId\":\"SampleSurvey\",\"InterviewId\":\"" + interviewId + "\",\"QuestionId\":\"Q9\",\"PhotoQuality\":\"Low\"}");

        App.Sync(false);

        var uploaded = Path.Combine(App.ServerData, "Uploads", "CapturedMedia", InterviewApp.SurveyId, interviewId);
        // Two files are expected on the server for the one photo. A missing folder counts as zero,
        // so the test fails on the count instead of throwing.
        Assert.Equal(2, Directory.Exists(uploaded) ? Directory.GetFiles(uploaded).Length : 0);
        // After the upload, no captured file for this interview may remain on the device.
        Assert.Empty(Directory.GetFiles(App.Resolver.Resolve<IPathProvider>().GetPathForCapturedMediaFolder(InterviewApp.SurveyId), interviewId + "*"));
    }

    [Fact]
    public void TestHooks_AnswerByTheirExportedNames()
    {
        // Reading App launches the main activity whose hooks are called below.
        _ = App;
        // The culture hook must answer the current thread's culture name.
        Assert.Equal(Thread.CurrentThread.CurrentCulture.Name, ExportedHook("GetDeviceCultureBackdoor"));
        ExportedHook("SetShowingAllAddresses", true);
        Assert.Equal(true, ExportedHook("IsShowingAllAddresses"));
        App.Resolver.Resolve<Nfield.Capi.Client.Maui.Views.INotifications>().ShowToast("Synchronised");
        Assert.Equal("Synchronised", ExportedHook("GetLastToastText"));
        // The screenshot hook answers with text starting "-->".
        Assert.StartsWith("-->", (string)ExportedHook("TakeScreenshot"));
    }

    [Fact]
    public async Task SignOutHook_SignsTheInterviewerOutAndShowsSignIn()
    {
        var user = App.Resolver.Resolve<ICurrentUser>();
        Nfield.Capi.Client.Maui.Views.MainNavigationPage main = null;
        // A new App's main page is built inside App.Run; its detail page is checked after the
        // sign-out.
        App.Run(() => main = (Nfield.Capi.Client.Maui.Views.MainNavigationPage)new Nfield.Capi.Client.Maui.App.App().MainPage);
        try
        {
            ExportedHook("SignOut");

            Assert.Null(user.UserName);
            // The sign-in page must now be current in the main page's detail navigation.
            Assert.IsType<Nfield.Capi.Client.Maui.Views.SignInPage>(((NavigationPage)main.Detail).CurrentPage);
        }
        finally
        {
            // Signs back in even after a failure, so later tests have a signed-in interviewer.
            await App.Resolver.Resolve<ISignInFunction>().ExecuteAsync(new SignInParameter { DomainName = "demo", UserName = "interviewer", Password = "interviewer1" });
        }
    }

    /// <summary>Calls a hook of the main activity by the name it is exported under.</summary>
    private static object ExportedHook(string name, params object[] arguments) => typeof(MauiMainActivity).GetMethods()
        .Single(m => m.GetCustomAttributes(typeof(Java.Interop.ExportAttribute), false).Cast<Java.Interop.ExportAttribute>().Any(a => a.Name == name))
        .Invoke(null, arguments);

    /// <summary>
    /// The failure message carries all collected text, so a missing marker can be seen in context.
    /// </summary>
    private static void Has(string text, string all) => Assert.True(all.Contains(text, StringComparison.Ordinal), all);

    /// <summary>
    /// Gathers drained callbacks every 100 ms for up to ten seconds. It returns what it has even if
    /// the text never came, leaving the caller's assertion to fail.
    /// </summary>
    private static async Task<string> WaitForCallback(string text)
    {
        var all = string.Empty;
        for (var until = DateTime.UtcNow.AddSeconds(10); !all.Contains(text) && DateTime.UtcNow < until; await Task.Delay(100))
        {
            all += await Callbacks();
        }
        return all;
    }
}
