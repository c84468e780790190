/*
 * Lets a view take one untyped parameter for extra initialization.
 */
namespace Nfield.Capi.Client.Forms.Views
{
    public interface IExtraInit
    {
        void Initialize(object parameter);
    }
}
