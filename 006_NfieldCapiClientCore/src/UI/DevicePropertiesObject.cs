/*
 * Gives page scripts read access to device information. Hardware and OS values come from the Build
 * class; locale, orientation and screen metrics come from the resources, and the user agent from
 * the string captured at construction. Each getter carries the Export attribute so script can call
 * it once the object is added to a web view as a JavaScript interface. Every value is returned as
 * a string.
 */
namespace Nfield.Capi.Client.Core.UI
{
    using System.Globalization;

    using global::Android.Content.Res;
    using global::Android.OS;

    using Java.Interop;

    internal class DevicePropertiesObject : Java.Lang.Object
    {
        private readonly Resources _resources;

        private readonly string _userAgent;

        public DevicePropertiesObject(Resources resources, string userAgent)
        {
            _resources = resources;
            // The user agent is fixed here, so later changes to the web view's user agent string
            // are not seen through GetUserAgent.
            _userAgent = userAgent;
        }

        [Export]
        public static string GetAndroidRelease()
        {
            return Build.VERSION.Release;
        }

        [Export]
        public static string GetAndroidSdk()
        {
            return Build.VERSION.Sdk;
        }

        [Export]
        public static string GetBrand()
        {
            return Build.Brand;
        }

        [Export]
        public static string GetDevice()
        {
            return Build.Device;
        }

        [Export]
        public static string GetManufacturer()
        {
            return Build.Manufacturer;
        }

        [Export]
        public static string GetModel()
        {
            return Build.Model;
        }

        [Export]
        public static string GetProduct()
        {
            return Build.Product;
        }

        [Export]
        public string GetCountry()
        {
            return _resources.Configuration.Locale.Country;
        }

        [Export]
        public string GetLanguage()
        {
            return _resources.Configuration.Locale.Language;
        }

        [Export]
        public string GetOrientation()
        {
            // Returns the name of the orientation enum value rather than its number.
            return _resources.Configuration.Orientation.ToString();
        }

        [Export]
        public string GetDensity()
        {
            // Formatted with the invariant culture, so the decimal separator is always a dot, for
            // example "2.75".
            return _resources.DisplayMetrics.Density.ToString(CultureInfo.InvariantCulture);
        }

        [Export]
        public string GetDensityDpi()
        {
            return _resources.DisplayMetrics.DensityDpi.ToString();
        }

        [Export]
        public string GetHeight()
        {
            return _resources.DisplayMetrics.HeightPixels.ToString(CultureInfo.InvariantCulture);
        }

        [Export]
        public string GetWidth()
        {
            return _resources.DisplayMetrics.WidthPixels.ToString(CultureInfo.InvariantCulture);
        }

        [Export]
        public string GetUserAgent()
        {
            return _userAgent;
        }
    }
}
