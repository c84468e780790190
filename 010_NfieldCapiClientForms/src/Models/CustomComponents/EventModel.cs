/*
 * Plain data for an event: a name, a description, and start and end times.
 */
using System;

namespace Nfield.Capi.Client.Forms.Models.CustomComponents
{
    public class EventModel
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime Starting { get; set; }

        public DateTime Ending { get; set; }
    }
}
