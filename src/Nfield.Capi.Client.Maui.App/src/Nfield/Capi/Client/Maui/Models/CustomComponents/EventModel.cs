/*
 * Plain data for one event: a name, a description and its start and end times.
 */
namespace Nfield.Capi.Client.Maui.Models.CustomComponents;

public class EventModel
{
    public string Name { get; set; }

    public string Description { get; set; }

    public DateTime Starting { get; set; }

    public DateTime Ending { get; set; }
}
