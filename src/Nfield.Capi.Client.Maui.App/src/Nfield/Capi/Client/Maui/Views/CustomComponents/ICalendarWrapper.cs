/*
 * Exposes a built calendar as a MAUI IView that a page can host.
 */
using Nfield.Capi.Client.Maui.Models;

namespace Nfield.Capi.Client.Maui.Views.CustomComponents;

public interface ICalendarWrapper
{
    public IView Calendar { get; }
}
