/*
 * Identifies user interface actions passed to TrackUIUsage. Values are explicit, with None as zero
 * and so the default, so the numbers stay fixed if members are reordered.
 */
namespace Nfield.Capi.Client.Core.Logging
{
    public enum UiUsage
    {
        None = 0,
        AddAddress = 1,
        OpenQuota = 2,
        OpenSamplingPointsList = 3,
        StartSurvey = 4,
        DiscardOnGoing = 5,
        ContinueOnGoing = 6,
        CardButtonClicked = 7,
        ExpandCardClicked = 8,
        ContextMenuClicked = 9,
        MenuItemClicked = 10,
        ShowAppointment = 11,
        ExpandCalendar = 12,
        SaveAppointment = 13
    }
}
