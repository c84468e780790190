/*
 * Holds the info text and event items shown for one calendar day.
 */
using Nfield.Capi.Client.Maui.Models;

namespace Nfield.Capi.Client.Maui.App.Models.CalendarControls;

public class CalendarModel
{
    public String DayInfoText { get; set; }

    public IList<CalendarEventItem> CalendarEventItems { get; internal set; }

    /// <summary>
    /// True only when the list is non-null and holds at least one item; any value set is discarded.
    /// </summary>
    public bool HasEvents
    {
        get => CalendarEventItems?.Count > 0;
        set
        {
        }
    }

    public CalendarModel()
    {
    }

}
