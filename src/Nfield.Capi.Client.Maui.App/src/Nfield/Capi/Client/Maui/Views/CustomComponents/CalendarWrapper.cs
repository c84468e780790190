/*
 * Holds the view passed to its constructor and returns it unchanged through Calendar, so builders
 * can hand the calendar control out through ICalendarWrapper.
 */
namespace Nfield.Capi.Client.Maui.Views.CustomComponents;

using TordeRia.DependencyInjection;

[Binding(typeof(ICalendarWrapper), Behavior = BindingBehavior.Factory)]
public class CalendarWrapper : ICalendarWrapper
{
    #region Fields

    private readonly IView _calendar;

    #endregion


    #region Constructors

    public CalendarWrapper(IView calendar)
    {
        _calendar = calendar;
    }
    #endregion


    #region Implementation of ICalendarWrapper

    public IView Calendar => _calendar;

    #endregion
}
