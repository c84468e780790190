/*
 * App settings: sync URI, user agent, device id, version number and name, locale, an upgrade
 * check, and preferences for copying addresses, uploading the database on sync, device speedup,
 * automated interview storing and enhanced syncing. Speedup and automated storing each have a
 * change event.
 */
using System;
using Nfield.Capi.Client.Core.UI;
using Nfield.Capi.Client.Core.Communication;

namespace Nfield.Capi.Client.Core
{
    public interface IApplicationSettings
    {
        // Runtime
        Uri SynchronizationUri { get; }
        string DefaultUserAgent { get; set; }
        string DeviceId { get; }
        
        // Build info
        int VersionNumber { get; }

        // Version info
        string VersionName { get; }
        bool IsAppUpgraded();
        string CurrentApplicationLocale { get; }

        bool ShouldCopyAddress { get; set; }
        bool ShouldUploadDatabaseOnSync { get; set; }
        bool SpeedupDevice { get;  set; }
        event EventHandler<DeviceSpeedupEventArgs> DeviceSpeedupChanged;
        bool InterviewAutomatedStoringEnabled { get; set; }
        event EventHandler<InterviewAutomatedStoringSettingEventArgs> InterviewAutomatedStoringSettingChanged;
        string EnhancedSyncing {get; set;}
    }
}
