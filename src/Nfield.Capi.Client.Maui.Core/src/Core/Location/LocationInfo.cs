/*
 * Holds one location reading plus whether geolocation was enabled when the reading began, and
 * turns it into a JSON paradata object. The manager creates an instance, then fills in coordinates
 * and accuracy as positions arrive. GetParaDataLocation reads whatever values are present at the
 * moment it is called.
 */
namespace Nfield.Capi.Client.Maui.Core.Location
{
    using System;
    using System.Globalization;

    using Nfield.Capi.Client.Core.FormsInterfaces;

    using GeolocatorPlugin.Abstractions;

    using Newtonsoft.Json.Linq;

#pragma warning disable CS0618

    public class LocationInfo : Position, ILocationInfo
    {
        public LocationInfo(bool isGeolocationEnabled)
        {
            IsGeolocationEnabled = isGeolocationEnabled;
        }

        [Obsolete("This paradata setting will be deprecated because provider, now is transparent to the client and if you have a location with enough accuracy, you don't care about GPS or network are enabled.")]
        public bool GPSEnabled => IsGeolocationEnabled;

        [Obsolete("This paradata setting will be deprecated because provider, now is transparent to the client and if you have a location with enough accuracy, you don't care about GPS or network are enabled.")]
        public bool NetworkEnabled => IsGeolocationEnabled;

        [Obsolete("This paradata setting will be deprecated because provider, now is transparent to the client and if you have a location with enough accuracy, you don't care about GPS or network are enabled.")]
        public string Provider => "unknown";

        public bool IsGeolocationEnabled { get; private set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Accuracy { get; set; }

        public JObject GetParaDataLocation()
        {
            var location = new JObject();

            // A coordinate of exactly 0 counts as no fix, so an unfilled instance yields only the
            // IsGeolocationEnabled flag.
            if (IsGeolocationEnabled && Latitude != 0 && Longitude != 0 && Accuracy >= 0)
            {
                // Invariant culture keeps a dot as the decimal separator on every device;
                // 52.1234567 becomes "52.12346".
                location["latitude"] = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:0.00000}",
                    Latitude);
                location["longitude"] = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:0.00000}",
                    Longitude);
                // Convert.ToInt32 rounds to the nearest integer with ties going to even, so 12.6
                // gives 13 and 12.5 gives 12.
                location["accuracy"] = Convert.ToInt32(Accuracy);
            }

            // Written in every case, including when no coordinates are added.
            location["IsGeolocationEnabled"] = IsGeolocationEnabled;
            return location;
        }
    }

#pragma warning restore CS0618
}
