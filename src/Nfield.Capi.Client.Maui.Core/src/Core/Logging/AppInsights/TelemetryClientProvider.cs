/*
 * Keeps one process-wide Application Insights client and configuration, both created lazily.
 * Assigning a configuration attaches a server telemetry channel that buffers to the local
 * application data folder. It then drops the cached client, so the next read of Client builds a
 * new one against the new configuration.
 */
namespace Nfield.Capi.Client.Maui.Core.Logging.AppInsights
{
    using System;

    using Microsoft.ApplicationInsights;
    using Microsoft.ApplicationInsights.Extensibility;
    using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;

    public static class TelemetryClientProvider
    {
        private static TelemetryClient _telemetryClient;
        private static TelemetryConfiguration _telemetryConfiguration;

        public const string CapiClientAppInsightsConnectionString = "CapiClientAppInsightsConnectionString";

        public static TelemetryClient Client
        {
            // Reading Client first may create the default configuration through the property
            // below.
            get { return _telemetryClient ?? (_telemetryClient = new TelemetryClient(TelemetryConfiguration)); }
            set { _telemetryClient = value; }
        }

        public static TelemetryConfiguration TelemetryConfiguration
        {
            get
            {
                if (_telemetryConfiguration == null)
                {
                    _telemetryConfiguration = TelemetryConfiguration.CreateDefault();
                }
                return _telemetryConfiguration;
            }
            set
            {
                var appDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // Assigning null skips the channel setup; the next read then recreates a default
                // configuration.
                if (value != null)
                {
                    var channel = new ServerTelemetryChannel { StorageFolder = appDataDirectory };
                    value.TelemetryChannel = channel;
                    channel.Initialize(value);
                }
                _telemetryConfiguration = value;
                // Without this reset, the client would keep sending through the old configuration.
                _telemetryClient = null;
            }
        }
    }
}
