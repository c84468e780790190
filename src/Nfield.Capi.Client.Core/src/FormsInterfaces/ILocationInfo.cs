/*
 * A location reading with settable coordinates and accuracy; GetParaDataLocation returns it as a
 * Json.NET JObject.
 */
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.FormsInterfaces
{
    public interface ILocationInfo
    {
        double Latitude { get; set; }

        double Longitude { get; set; }

        double Accuracy { get; set; }

        bool IsGeolocationEnabled { get; }

        JObject GetParaDataLocation();
    }
}
