/*
 * Maps a page variable name to a boolean: "TRUE" in any letter case gives true, "DEBUG" gives
 * IsDebug, which returns false, and any other name gives false.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal static class HtmlPageVariables
    {
        private static bool IsDebug
        {
            get
            {
                return false;
            }
        }

        public static bool GetValue(string property)
        {
            var value = false;

            // A null property throws here, because ToUpperInvariant is called on it.
            switch (property.ToUpperInvariant())
            {
                case "TRUE":
                    value = true;
                    break;
                case "DEBUG":
                    value = IsDebug;
                    break;
            }

            return value;
        }
    }
}
