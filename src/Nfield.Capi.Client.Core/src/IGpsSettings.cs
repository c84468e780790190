namespace Nfield.Capi.Client.Core
{
    /// <summary>
    /// Provides functionality to start a configuration tool for GPS settings
    /// </summary>
    public interface IGpsSettings
    {
        /// <summary>
        /// Display the settings of the GPS
        /// </summary>
        void DisplaySettings();
    }
}
