using Interview.Tests;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia.DependencyInjection;
using Xunit;

namespace Places.Tests;

/// <summary>
/// The app started once as Interview.Tests starts it (signed in and synced against the survey
/// server stand-in), its survey asking for a location before interviews, and its App built.
/// </summary>
public sealed class PlacesApp
{
    public const string SurveyId = "SampleSurvey";
    private static readonly Lazy<PlacesApp> Instance = new(() => new PlacesApp());

    public static PlacesApp Current => Instance.Value;

    public IDependencyResolver Resolver => _app.Resolver;

    public string ServerData => _app.ServerData;

    private readonly InterviewApp _app;

    private PlacesApp()
    {
        _app = new InterviewApp("places-tests", serverData =>
        {
            // The survey asks for a location of 50 metres or better before its interviews, waiting
            // at most 5 seconds; the device's location stand-in reports one of 12 metres.
            var settings = Path.Combine(serverData, "Surveys", SurveyId, "settings.json");
            File.WriteAllText(settings, File.ReadAllText(settings).TrimEnd().TrimEnd(']') + ",\n  { \"Setting\": \"LocationAccuracy\", \"Value\": \"50\" },\n  { \"Setting\": \"LocationWaitTime\", \"Value\": \"5\" }\n]\n");
            Environment.SetEnvironmentVariable("GEOLOCATOR_POSITIONS", "52.37,4.89,12");
        });
        Run(() => App = new Nfield.Capi.Client.Maui.App.App());
        CurrentUser = Resolver.Resolve<ICurrentUser>();
    }

    public ICurrentUser CurrentUser { get; }

    public Nfield.Capi.Client.Maui.App.App App { get; private set; }

    /// <summary>Runs on the app's main thread, where pages are built and bindings fire.</summary>
    public void Run(Action action) => Run<object>(() => { action(); return null; });

    public T Run<T>(Func<T> func)
    {
        var task = _app.Host.Looper.Run(func);
        Assert.True(task.Wait(TimeSpan.FromSeconds(30)), "the main thread is blocked");
        return task.Result;
    }

    /// <summary>
    /// Waits for what a page's command does in the background to show on its view model.
    /// </summary>
    public void WaitUntil(Func<bool> condition, int seconds = 20)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!Run(condition))
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Thread.Sleep(50);
        }
    }

    /// <summary>Opens a page as the navigation does: from the app's page list, its view model bound.</summary>
    public T Open<T>(Nfield.Capi.Client.Maui.Models.NavigationItemId id) where T : Page =>
        Run(() => (T)Resolver.Resolve<Nfield.Capi.Client.Maui.Views.INavigationPagesList>().GetPage(id).CurrentPage);
}
