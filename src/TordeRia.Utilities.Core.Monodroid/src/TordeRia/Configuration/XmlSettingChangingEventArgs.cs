using System;

namespace TordeRia.Configuration
{
    /// <summary>
    /// Raised before a setting changes or is removed.
    /// </summary>
    public class XmlSettingChangingEventArgs : EventArgs
    {
        public XmlSettingChangingEventArgs(XmlSettingsChangeType changeType)
        {
            ChangeType = changeType;
        }

        public XmlSettingsChangeType ChangeType { get; private set; }
    }
}
