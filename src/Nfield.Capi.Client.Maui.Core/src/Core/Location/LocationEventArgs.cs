/*
 * Event arguments that carry one location snapshot to listeners; the location is fixed at
 * construction and exposed read-only.
 */
namespace Nfield.Capi.Client.Maui.Core.Location
{
    using System;

    using Nfield.Capi.Client.Core.FormsInterfaces;

    public class LocationEventArgs : EventArgs, IEventArgsLocationInfo
    {
        public LocationEventArgs(ILocationInfo location)
        {
            this.Location = location;
        }

        public ILocationInfo Location { get; }
    }
}
