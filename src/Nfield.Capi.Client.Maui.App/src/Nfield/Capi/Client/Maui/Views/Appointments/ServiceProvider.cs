using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;

namespace Nfield.Capi.Client.Maui.Views.Appointments;

/// <summary>
/// What a markup extension called from code needs to find its place in the page: the target
/// object first, then its parents out to the page, as compiled XAML hands them. A static resource
/// is then looked up in those parents' resources and then in the application's.
/// </summary>
internal sealed class ServiceProvider : IServiceProvider
{
    private readonly XamlServiceProvider _provider = new XamlServiceProvider();

    public ServiceProvider(object[] objectAndParents)
    {
        _provider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(objectAndParents, null, null));
    }

    public object GetService(Type serviceType) => _provider.GetService(serviceType);
}
