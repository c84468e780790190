/*
 * Event data carrying the new synchronization location as a string, fixed at construction.
 */
using System;

namespace Nfield.Capi.Client.Core.UI
{
    public class SynchronizationUrlChangedEventArgs : EventArgs
    {
        public string NewLocation { get; private set; }

        public SynchronizationUrlChangedEventArgs(string newLocation)
        {
            this.NewLocation = newLocation;
        }
    }
}
