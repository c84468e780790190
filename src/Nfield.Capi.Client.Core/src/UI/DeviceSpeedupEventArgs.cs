/*
 * Event data carrying one flag that says whether device speedup is on.
 */
using System;

namespace Nfield.Capi.Client.Core.UI
{
    public class DeviceSpeedupEventArgs : EventArgs
    {
        public bool Speedup { get; private set; }

        public DeviceSpeedupEventArgs(bool speedup)
        {
            Speedup = speedup;
        }
    }
}
