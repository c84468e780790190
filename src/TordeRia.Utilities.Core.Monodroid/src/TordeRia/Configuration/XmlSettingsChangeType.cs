namespace TordeRia.Configuration
{
    /// <summary>
    /// Contains the possible types for the change that happened to the setting
    /// </summary>
    public enum XmlSettingsChangeType
    {
        /// <summary>
        /// The value of the setting was changed
        /// </summary>
        Change,

        /// <summary>
        /// The value of the setting was removed
        /// </summary>
        Remove
    }
}
