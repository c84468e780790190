/*
 * Event data carrying a flag that tells whether the connection is slow.
 */
using System;

namespace Nfield.Capi.Client.Core.Communication
{
    public class SlowConnectionEventArgs : EventArgs
    {
        public bool SlowConnection { get; set; }
    }
}
