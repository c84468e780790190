/*
 * Exposes the built calendar only as an object, so callers must cast it.
 */
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Views.CustomComponents
{
    public interface ICalendarWrapper
    {
         object Calendar { get; }
    }
}
