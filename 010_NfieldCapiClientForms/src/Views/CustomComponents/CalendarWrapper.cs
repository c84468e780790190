/*
 * Holds a built calendar control and exposes it only as an object, so the ICalendarWrapper
 * interface carries no calendar control type.
 */
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Forms.Views.CustomComponents
{
    [Binding(typeof(ICalendarWrapper), Behavior = BindingBehavior.Singleton)]
    public class CalendarWrapper : ICalendarWrapper
    {
        private readonly object _calendar;

        public CalendarWrapper(object calendar)
        {
            this._calendar = calendar;
        }

        public object Calendar => this._calendar;
    }
}
