using Microsoft.Maui.ApplicationModel;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Providers;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Providers;

/// <summary>
/// The core's navigation runs its page changes on the app's main thread.
/// </summary>
[Binding(typeof(IRunOnUiThread), Behavior = BindingBehavior.Singleton)]
public class RunOnUiThreadProvider : IRunOnUiThread
{
    public void RunOnUiThread(Action action) => MainThread.BeginInvokeOnMainThread(action);
}

/// <summary>
/// Interview pages resize with the keyboard, other pages pan: the app's own window settings.
/// </summary>
[Binding(typeof(ISoftInputModeProvider), Behavior = BindingBehavior.Singleton)]
public class SoftInputModeProvider : ISoftInputModeProvider
{
    public void SetSoftInputModeToAdjustResize() => (Microsoft.Maui.Controls.Application.Current as Nfield.Capi.Client.Maui.App.App)?.SetResize();

    public void SetSoftInputModeToAdjustPan() => (Microsoft.Maui.Controls.Application.Current as Nfield.Capi.Client.Maui.App.App)?.SetPan();
}
