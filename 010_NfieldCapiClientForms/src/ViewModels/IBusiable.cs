/*
 * Lets a view model be marked busy, and separately whether that busy state is shown.
 */
namespace Nfield.Capi.Client.Forms.ViewModels
{
    public interface IBusiable
    {
        bool IsBusy { get; set; }
        bool ShowBusy { get; set; }
    }
}
