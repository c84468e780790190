/*
 * Controls location: the settings screen, enabled and available checks, and a listener that starts
 * in four ways and returns the last reading when stopped.
 */
namespace Nfield.Capi.Client.Core.FormsInterfaces
{
    using System;
    using System.Threading.Tasks;

    public interface ILocationManager
    {
        void DisplaySettings();

        bool IsLocationEnabled();

        bool IsLocationAvailable();

        Task StartLocationListener();

        Task StartLocationListener(bool autoStop);

        Task StartLocationListener(EventHandler<IEventArgsLocationInfo> LocationListener);

        /// <summary>
        /// The fullest overload takes a handler, a required accuracy and the autoStop flag.
        /// </summary>
        Task StartLocationListener(EventHandler<IEventArgsLocationInfo> LocationListener, double requiredAccuracy, bool autoStop);

        Task<ILocationInfo> StopLocationListener();

        Task<ILocationInfo> GetLastLocationAsync();
    }
}
