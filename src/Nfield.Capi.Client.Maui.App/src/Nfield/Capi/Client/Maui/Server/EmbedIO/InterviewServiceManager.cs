using Nfield.Capi.Client.Core.Infrastructure;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

/// <summary>
/// The interview service of the MAUI app is its own web server: the core starts it, waits for it
/// and asks it to reload through this manager. Requests reach the server over HTTP, so none is
/// handed across here.
/// </summary>
[Binding(typeof(IInterviewServiceManager), Behavior = BindingBehavior.Singleton)]
public class InterviewServiceManager : IInterviewServiceManager
{
    /// <summary>
    /// How long WaitForServiceRunning waits for the server to listen.
    /// </summary>
    internal static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);

    public void StartService() => WebServerManager.StartWebServer();

    public void StopService() => WebServerManager.StopWebServer();

    /// <summary>
    /// Starts the server when it is not running yet, and reports whether it listens within the
    /// start timeout.
    /// </summary>
    public bool WaitForServiceRunning()
    {
        StartService();
        return SpinWait.SpinUntil(() => WebServerManager.IsListening, StartTimeout);
    }

    /// <summary>
    /// The app's server cannot be restarted within the process (see WebServerManager), so a reload
    /// after a sync leaves it running; the caller clears the web cache.
    /// </summary>
    public void ReloadService()
    {
    }

    public CrossAppDomainHttpResponse ProcessRequest(CrossAppDomainHttpRequest request)
    {
        throw new NotSupportedException("The interview pages are requested over HTTP from the app's web server.");
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
