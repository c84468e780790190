/*
 * Declares the busy-state flags that ICommandFactory overloads accept.
 */
namespace Nfield.Capi.Client.Maui.ViewModels;

public interface IBusiable
{
    bool IsBusy { get; set; }
    bool ShowBusy { get; set; }
}
