using System.Net;
using System.Net.Sockets;
using System.Reflection;
using AndroidHost;
using Nfield.Capi.Client;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Plugins;
using TordeRia.DependencyInjection;
using Xunit;

namespace Places.Tests;

/// <summary>
/// The app started once as the device starts it (host, bootstrapper, platform bindings), pointed
/// at the survey server stand-in over a copy of its sample data, signed in and synced.
/// </summary>
public sealed class PlacesApp
{
    public const string SurveyId = "SampleSurvey";
    private static readonly Lazy<PlacesApp> Instance = new(() => new PlacesApp());

    public static PlacesApp Current => Instance.Value;

    public Host Host { get; }

    public IDependencyResolver Resolver { get; private set; }

    public string ServerData { get; }

    private readonly SurveyServer.SurveyServer _server;

    private PlacesApp()
    {
        // An interview start waits for the app's web server, whose port is fixed: runs that start
        // it take turns as Interview.Tests does, through a lock file held until the process ends.
        SpinWait.SpinUntil(() => Interview.Tests.InterviewApp.TakePortLock() && Interview.Tests.InterviewApp.PortIsFree(), TimeSpan.FromMinutes(5));
        var root = Path.Combine(Path.GetTempPath(), "places-tests-" + Guid.NewGuid().ToString("N"));
        ServerData = Path.Combine(root, "server");
        var sample = Path.Combine(AppContext.BaseDirectory, "SampleData");
        foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(ServerData, Path.GetRelativePath(sample, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        // The survey asks for a location of 50 metres or better before its interviews, waiting at
        // most 5 seconds; the device's location stand-in reports one of 12 metres.
        var settings = Path.Combine(ServerData, "Surveys", SurveyId, "settings.json");
        File.WriteAllText(settings, File.ReadAllText(settings).TrimEnd().TrimEnd(']') + ",\n  { \"Setting\": \"LocationAccuracy\", \"Value\": \"50\" },\n  { \"Setting\": \"LocationWaitTime\", \"Value\": \"5\" }\n]\n");
        Environment.SetEnvironmentVariable("GEOLOCATOR_POSITIONS", "52.37,4.89,12");
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _server = new SurveyServer.SurveyServer(port, ServerData);
        _server.Start();

        Host = Host.Install(Path.Combine(root, "device"), typeof(MauiProgram).Assembly);
        Run(() =>
        {
            new Nfield.Capi.Client.Maui.App.MauiCapiClientAppBootstrapper().Bootstrap();
            Resolver = DependencyResolverProvider.Current;
            typeof(MauiProgram).GetMethod("AddBindings", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new object[] { Resolver });
            Resolver.Resolve<ISettingsManager>().SetSetting(SettingKey.ApiUrl, _server.BaseUrl);
            MauiProgram.AddBindingsForServiceClients(Resolver);
            // The syncing page's view model makes itself the sync plugin.
            Resolver.Resolve<Nfield.Capi.Client.Maui.ViewModels.Root.RootSyncingViewModel>();
            App = new Nfield.Capi.Client.Maui.App.App();
        });
        var signIn = Resolver.Resolve<ISignInFunction>().ExecuteAsync(
            new SignInParameter { DomainName = "demo", UserName = "interviewer", Password = "interviewer1" }).GetAwaiter().GetResult();
        Assert.Equal(AuthenticationStatus.Success, signIn.Status);
        var sync = Resolver.Resolve<ISyncFunction>().ExecuteAsync(new SyncParameters
        {
            IsInitialLogOn = true,
            SyncPlugin = Resolver.Resolve<ISyncPluginProvider>().CurrentSyncPlugin
        }).GetAwaiter().GetResult();
        Assert.True(sync.Status == Nfield.Capi.Client.Core.Commands.CommandStatusCode.Ok, sync.Exception?.ToString());
        CurrentUser = Resolver.Resolve<ICurrentUser>();
    }

    public ICurrentUser CurrentUser { get; }

    public Nfield.Capi.Client.Maui.App.App App { get; private set; }

    /// <summary>Runs on the app's main thread, where pages are built and bindings fire.</summary>
    public void Run(Action action) => Run<object>(() => { action(); return null; });

    public T Run<T>(Func<T> func)
    {
        var task = Host.Looper.Run(func);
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
