/*
 * Contract for showing settings and raising an event when the synchronization URL changes.
 */
using System;

namespace Nfield.Capi.Client.Core.UI
{
    public interface IApplicationSettingsUI
    {
        event EventHandler<SynchronizationUrlChangedEventArgs> SynchronizationUrlChanged;

        void Show();
    }
}
