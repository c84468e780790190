using System;

namespace TordeRia.Configuration
{
    /// <summary>
    /// Raised after a setting changed or was removed.
    /// </summary>
    public class XmlSettingChangedEventArgs : EventArgs
    {
        public XmlSettingChangedEventArgs(XmlSettingsChangeType changeType)
        {
            ChangeType = changeType;
        }

        public XmlSettingsChangeType ChangeType { get; private set; }
    }
}
