/*
 * Holds a settable connection-available flag and raises events when the network appears or
 * disappears.
 */
using System;

namespace Nfield.Capi.Client.Core.Communication
{
    public interface IConnectionListener
    {
        bool IsConnectionAvailable { get;  set; }
        event EventHandler NetworkAvailable;
        event EventHandler NetworkUnavailable;
    }
}
