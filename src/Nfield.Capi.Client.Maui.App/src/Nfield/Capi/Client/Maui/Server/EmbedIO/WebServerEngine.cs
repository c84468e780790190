using Nfield.Capi.Client.Core.Infrastructure;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

/// <summary>
/// The core's handle on the local web server, which in the MAUI app is WebServerManager's.
/// Its modules run each request to the end without a cancellation token, so a sign-out from sync
/// has no request to abort.
/// </summary>
[Binding(typeof(ILightweightWebserverEngine), Behavior = BindingBehavior.Singleton)]
public class WebServerEngine : ILightweightWebserverEngine
{
    public event EventHandler ListeningStarted;

    public void Start()
    {
        WebServerManager.StartWebServer();
        if (SpinWait.SpinUntil(() => WebServerManager.IsListening, InterviewServiceManager.StartTimeout))
        {
            ListeningStarted?.Invoke(this, EventArgs.Empty);
        }
    }

    public void Halt() => WebServerManager.StopWebServer();

    public void CancelAllRequests()
    {
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
