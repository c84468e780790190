/*
 * Wraps a geolocator Position so it also satisfies the client's ILocation contract, and turns it
 * into paradata JSON. The explicit ILocation properties read and write the inherited Position
 * properties directly, so both views always show the same values. GetParaDataLocation builds a
 * JObject that omits missing coordinates and accuracy, then adds three constant provider entries.
 */
using Newtonsoft.Json.Linq;
using Plugin.Geolocator.Abstractions;

namespace Obdetec.Capi.Client.Forms.Core.Location
{
    public class Location : Position, Obdetec.Capi.Client.Core.FormsInterfaces.ILocation
    {
        public Location() : base()
        {
        }

        /// <summary>
        /// Copies an existing Position through the base constructor, so a geolocator result can be
        /// wrapped without copying each field by hand.
        /// </summary>
        public Location(Position position) : base(position)
        {
        }

        double Obdetec.Capi.Client.Core.FormsInterfaces.ILocation.Latitude
        {
            get
            {
                return base.Latitude;
            }
            set
            {
                base.Latitude = value;
            }
        }

        double Obdetec.Capi.Client.Core.FormsInterfaces.ILocation.Longitude
        {
            get
            {
                return base.Longitude;
            }
            set
            {
                base.Longitude = value;
            }
        }

        double Obdetec.Capi.Client.Core.FormsInterfaces.ILocation.Accuracy
        {
            get
            {
                return base.Accuracy;
            }
            set
            {
                base.Accuracy = value;
            }
        }

        [System.Obsolete("This paradata setting will be deprecated because provider, now is transparent to the client and if you have a location with enough accuracy, you don't care about GPS or network are enabled.")]
        public bool GPSEnabled => true;

        [System.Obsolete("This paradata setting will be deprecated because provider, now is transparent to the client and if you have a location with enough accuracy, you don't care about GPS or network are enabled.")]
        public bool NetworkEnabled => true; 

        [System.Obsolete("This paradata setting will be deprecated because provider, now is transparent to the client and if you have a location with enough accuracy, you don't care about GPS or network are enabled.")]
        public string Provider => "gps";

        public JObject GetParaDataLocation()
        {
            var location = new JObject();

            // A coordinate of exactly 0 counts as unset and its key is left out; for example,
            // Latitude 0 with Longitude 4.9 yields only "longitude".
            if (!this.Latitude.Equals(0))
            {
                location["latitude"] = this.Latitude;
            }
            if (!this.Longitude.Equals(0))
            {
                location["longitude"] = this.Longitude;
            }
            if (this.Accuracy > 0)
            {
                // Convert.ToInt32 rounds halves to even: 12.5 becomes 12 and 13.5 becomes 14. An
                // accuracy beyond the int range throws OverflowException.
                location["accuracy"] = System.Convert.ToInt32(this.Accuracy);
            }

            // These three keys are written on every call, whatever the position data, always as
            // true, true and "gps".
            location["GPSEnabled"] = this.GPSEnabled;
            location["NetworkEnabled"] = this.NetworkEnabled;
            location["provider"] = this.Provider;

            return location;
        }
    }
}
