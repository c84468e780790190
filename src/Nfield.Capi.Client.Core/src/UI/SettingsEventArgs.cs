/*
 * Event arguments that report which settings changed: the speed-up option, the URL, or automated
 * storing being disabled.
 */
namespace Nfield.Capi.Client.Core.UI
{
    using System;

    public class SettingsEventArgs : EventArgs
    {
        public bool SpeedupHasChanged { get; set; }

        public bool UrlHasChanged { get; set; }

        public bool AutomatedStoringHasDisabled { get; set; }
    }
}
