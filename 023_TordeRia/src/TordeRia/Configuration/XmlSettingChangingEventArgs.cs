using System.ComponentModel;

namespace TordeRia.Configuration
{
    /// <summary>
    /// Raised before a setting changes or is removed; setting Cancel stops the change.
    /// </summary>
    public class XmlSettingChangingEventArgs : CancelEventArgs
    {
        public XmlSettingChangingEventArgs(XmlSettingsChangeType changeType)
        {
            ChangeType = changeType;
        }

        public XmlSettingsChangeType ChangeType { get; private set; }
    }
}
