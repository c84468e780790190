/*
 * Extends ExpandableItem with one settable day information text.
 */
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Models.CustomComponents
{
    public class CalendarItem : ExpandableItem
    {
        public string DayInfoText { get; set; }
    }
}
