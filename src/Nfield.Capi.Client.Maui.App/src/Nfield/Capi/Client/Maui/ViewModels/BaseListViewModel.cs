namespace Nfield.Capi.Client.Maui.ViewModels;

/// <summary>
/// Base of the list screens (surveys, sampling points, addresses, schedule). Their pages show the
/// list under the BaseContentView shadow strip.
/// </summary>
public class BaseListViewModel : BaseViewModel
{
    public BaseListViewModel()
    {
        HasShadow = true;
    }
}
