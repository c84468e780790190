using System.Net;
using System.Net.Sockets;
using System.Reflection;
using AndroidHost;
using Nfield.Capi.Client;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Maui.Server.EmbedIO;
using TordeRia.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Interview.Tests;

/// <summary>
/// The app started once as the device starts it (host, bootstrapper, platform bindings), pointed
/// at the survey server stand-in over a copy of its sample data, signed in and synced; its web
/// server answers on 127.0.0.1:8080 as it does for the WebView.
/// </summary>
public sealed class InterviewApp
{
    public const string SurveyId = "SampleSurvey";
    private static readonly Lazy<InterviewApp> Instance = new(() => new InterviewApp());

    public static InterviewApp Current => Instance.Value;

    public Host Host { get; }

    public IDependencyResolver Resolver { get; private set; }

    public string ServerData { get; }

    public HttpClient Web { get; } = new(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8080") };

    private readonly SurveyServer.SurveyServer _server;

    private InterviewApp() : this("interview-tests", null)
    {
    }

    /// <param name="name">Names the run's temp folder.</param>
    /// <param name="prepare">Changes the copy of the sample data before the server starts on it.</param>
    internal InterviewApp(string name, Action<string> prepare)
    {
        // The app's server has its port fixed; wait (bounded) while another run holds it. Test
        // runs that start the app here take turns through a lock file held until their process ends.
        SpinWait.SpinUntil(() => TakePortLock() && PortIsFree(), TimeSpan.FromMinutes(5));
        var root = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
        ServerData = Path.Combine(root, "server");
        var sample = Path.Combine(AppContext.BaseDirectory, "SampleData");
        foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(ServerData, Path.GetRelativePath(sample, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        prepare?.Invoke(ServerData);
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
        });
        var signIn = Resolver.Resolve<ISignInFunction>().ExecuteAsync(
            new SignInParameter { DomainName = "demo", UserName = "interviewer", Password = "interviewer1" }).GetAwaiter().GetResult();
        Assert.Equal(AuthenticationStatus.Success, signIn.Status);
        Sync(true);
        Assert.True(Resolver.Resolve<IInterviewServiceManager>().WaitForServiceRunning(), "the app's web server does not listen on 127.0.0.1:8080");
    }

    /// <summary>Runs a sync as the syncing page does, with its view model as the plugin.</summary>
    public void Sync(bool isInitialLogOn)
    {
        var sync = Resolver.Resolve<ISyncFunction>().ExecuteAsync(new SyncParameters
        {
            IsInitialLogOn = isInitialLogOn,
            SyncPlugin = Resolver.Resolve<ISyncPluginProvider>().CurrentSyncPlugin
        }).GetAwaiter().GetResult();
        Assert.True(sync.Status == Nfield.Capi.Client.Core.Commands.CommandStatusCode.Ok, sync.Exception?.ToString());
    }

    private static FileStream _portLock;

    internal static bool TakePortLock()
    {
        try
        {
            _portLock ??= new FileStream(Path.Combine(Path.GetTempPath(), "app-web-server-8080.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            return true;
        }
        catch (IOException)
        {
            Thread.Sleep(500);
            return false;
        }
    }

    internal static bool PortIsFree()
    {
        try
        {
            var listener = new TcpListener(IPAddress.Loopback, 8080);
            listener.Start();
            listener.Stop();
            return true;
        }
        catch (SocketException)
        {
            Thread.Sleep(500);
            return false;
        }
    }

    public void Run(Action action) => Host.Looper.Run(action).GetAwaiter().GetResult();
}
