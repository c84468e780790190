using System.Net;
using System.Net.Sockets;
using System.Reflection;
using AndroidHost;
using Nfield.Capi.Client;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.Views;
using TordeRia.DependencyInjection;

namespace SignIn.Tests;

/// <summary>
/// Starts the app once for all tests as the device does: the host's main thread and Essentials,
/// the app's bootstrapper and platform bindings, then App, whose main page is the flyout with the
/// sign-in page.
/// </summary>
public sealed class AppFixture
{
    private static readonly Lazy<AppFixture> Instance = new(() => new AppFixture());

    public static AppFixture Current => Instance.Value;

    public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "signin-tests-" + Guid.NewGuid().ToString("N"));

    public Host Host { get; }

    public IDependencyResolver Resolver { get; private set; }

    public Nfield.Capi.Client.Maui.App.App App { get; private set; }

    public ISettingsManager Settings => Resolver.Resolve<ISettingsManager>();

    public ICurrentUser CurrentUser => Resolver.Resolve<ICurrentUser>();

    public MainNavigationPage MainPage => Run(() => (MainNavigationPage)App.MainPage);

    private AppFixture()
    {
        Host = Host.Install(DataFolder, typeof(MauiProgram).Assembly);
        Run(() =>
        {
            new Nfield.Capi.Client.Maui.App.MauiCapiClientAppBootstrapper().Bootstrap();
            Resolver = DependencyResolverProvider.Current;
            typeof(MauiProgram).GetMethod("AddBindings", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new object[] { Resolver });
            App = new Nfield.Capi.Client.Maui.App.App();
        });
    }

    public void Run(Action action) => Host.Looper.Run(action).GetAwaiter().GetResult();

    public T Run<T>(Func<T> func) => Host.Looper.Run(func).GetAwaiter().GetResult();

    /// <summary>The page the flyout shows now.</summary>
    public Page CurrentPage => Run(() => ((NavigationPage)((MainNavigationPage)App.MainPage).Detail).CurrentPage);

    /// <summary>
    /// Polls on the main thread until the condition holds; false after the timeout. A sign-in
    /// waits up to 30 s for the app's interview server on port 8080, which another app on this
    /// machine may hold.
    /// </summary>
    public bool Until(Func<bool> condition, int seconds = 100)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < until)
        {
            if (Run(condition))
            {
                return true;
            }
            Thread.Sleep(50);
        }
        return false;
    }

    /// <summary>
    /// Types the credentials into the sign-in page on screen and taps Sign in.
    /// </summary>
    public SignInPage SignIn(string domain, string user, string password)
    {
        var page = (SignInPage)CurrentPage;
        Run(() =>
        {
            page._domainEntry.Text = domain;
            page._userNameEntry.Text = user;
            page._passwordEntry.Text = password;
            page.SignInButtonClick(null, EventArgs.Empty);
        });
        return page;
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}

/// <summary>
/// The survey server stand-in on a loopback port over a copy of its sample data; the app reaches
/// it through its own server-URL setting.
/// </summary>
public sealed class ServerStandIn : IDisposable
{
    private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "signin-server-" + Guid.NewGuid().ToString("N"));
    private readonly SurveyServer.SurveyServer _server;

    public ServerStandIn()
    {
        var sample = Path.Combine(AppContext.BaseDirectory, "SampleData");
        foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(_dataFolder, Path.GetRelativePath(sample, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        _server = new SurveyServer.SurveyServer(AppFixture.FreePort(), _dataFolder);
        _server.Start();
        Url = _server.BaseUrl;
    }

    public string Url { get; }

    /// <summary>Stops the server; a second call does nothing.</summary>
    public void Dispose()
    {
        if (!Directory.Exists(_dataFolder))
        {
            return;
        }
        _server.Dispose();
        Directory.Delete(_dataFolder, true);
    }
}
