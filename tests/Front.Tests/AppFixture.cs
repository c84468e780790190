using System.Reflection;
using AndroidHost;
using Nfield.Capi.Client;
using TordeRia.DependencyInjection;

namespace Front.Tests;

/// <summary>
/// Starts the app once for all tests as the device does: the host's main thread and Essentials,
/// the app's bootstrapper and platform bindings, then App itself, whose main page is the flyout
/// with the sign-in page.
/// </summary>
public sealed class AppFixture
{
    private static readonly Lazy<AppFixture> Instance = new(() => new AppFixture());

    public static AppFixture Current => Instance.Value;

    public Host Host { get; }

    public IDependencyResolver Resolver { get; private set; }

    public Nfield.Capi.Client.Maui.App.App App { get; private set; }

    private AppFixture()
    {
        var dataFolder = Path.Combine(Path.GetTempPath(), "front-tests-" + Guid.NewGuid().ToString("N"));
        Host = Host.Install(dataFolder, typeof(MauiProgram).Assembly);
        Run(() =>
        {
            new Nfield.Capi.Client.Maui.App.MauiCapiClientAppBootstrapper().Bootstrap();
            Resolver = DependencyResolverProvider.Current;
            typeof(MauiProgram).GetMethod("AddBindings", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new object[] { Resolver });
            App = new Nfield.Capi.Client.Maui.App.App();
        });
    }

    /// <summary>
    /// Runs the action on the app's main thread, where pages are built and bindings fire.
    /// </summary>
    public void Run(Action action) => Host.Looper.Run(action).GetAwaiter().GetResult();

    public T Run<T>(Func<T> func) => Host.Looper.Run(func).GetAwaiter().GetResult();
}
