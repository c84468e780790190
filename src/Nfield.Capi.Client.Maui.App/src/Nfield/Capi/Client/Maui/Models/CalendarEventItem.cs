/*
 * Holds three display strings for one calendar event row, all freely settable.
 */
namespace Nfield.Capi.Client.Maui.Models;

public class CalendarEventItem
{
    public string Number { get; set; }

    public string FromToTimes { get; set; }

    public string AddressDescription { get; set; }
}
