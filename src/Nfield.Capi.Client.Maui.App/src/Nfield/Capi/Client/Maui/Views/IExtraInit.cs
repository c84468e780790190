/*
 * Lets a view take one untyped parameter for initialization.
 */
namespace Nfield.Capi.Client.Maui.Views;

public interface IExtraInit
{
    void   Initialize(object parameter);
}
